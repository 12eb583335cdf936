/*
 * Builds a mask of zeros at least five long, one zero per digit of count.
 */
namespace Shared
{
	public static class Utilities
	{
		public static string GetNumberMask(int count)
		{
			string mask = "00000";
			
			// For example, 123456 gives "000000", while 99999 keeps "00000".
			if (count.ToString().Length > mask.Length)
			{
				mask = "";
				char[] chars = count.ToString().ToCharArray();

				for (int i = 0; i < chars.Length; i += 1)
				{
					mask = mask + "0";
				}
			}

			return mask;
		}
	}
}
