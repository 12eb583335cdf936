using System;
using System.Drawing;

namespace Shared.Example
{
	/// <summary>
	/// Lists the code point ranges of a font and shows a text with the characters the font lacks
	/// removed and replaced.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: Example.exe FONT TEXT");
				return;
			}

			FontGlyphSet glyphSet = new FontGlyphSet(new Font(args[0], 12));
			Console.WriteLine("RangeCount: {0}", glyphSet.RangeCount);
			Console.WriteLine("CodePointCount: {0}", glyphSet.CodePointCount);

			string mask = Utilities.GetNumberMask((int) glyphSet.RangeCount);
			for (int i = 1; i <= glyphSet.RangeCount; i++)
			{
				FontRange range = glyphSet.Ranges[i - 1];
				Console.WriteLine("{0} U+{1:X4}-U+{2:X4}", i.ToString(mask), range.First, range.Last);
			}

			Console.WriteLine("RemoveAbsent: {0}", glyphSet.RemoveAbsent(args[1]));
			Console.WriteLine("ReplaceAbsent: {0}", glyphSet.ReplaceAbsent(args[1], '?'));
		}
	}
}
