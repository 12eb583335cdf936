/*
 * Lists four kinds of path target: file, directory, list items, or line.
 */
namespace Shared
{
	public enum PathType
	{
		File,
		Directory,
		ListItems,
		Line
	}
}
