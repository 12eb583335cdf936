/*
 * Checks FontGlyphSet against one installed font: the range data it reads, Contains with the
 * lookup table off and on, and the string and array forms of RemoveAbsent and ReplaceAbsent.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace Shared.Tests
{
	public class FontGlyphSetTests
	{
		// DejaVu Sans (fonts-dejavu-core) holds Latin letters but no CJK ideographs and no control characters.
		private readonly FontGlyphSet glyphSet = new FontGlyphSet(new Font("DejaVu Sans", 12));

		[Fact]
		public void RangesAreReadFromTheFont()
		{
			Assert.True(glyphSet.RangeCount > 0);
			// Size grows by 4 per range above 16, so 10 ranges give 56.
			Assert.Equal(16 + 4 * glyphSet.RangeCount, glyphSet.Size);
			Assert.Equal(glyphSet.CodePointCount, (uint) glyphSet.Ranges.Sum(range => range.Count));
			Assert.Contains(glyphSet.Ranges, range => range.Contains('A'));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void ContainsAnswersWithTheLookupTableOffAndOn(bool fast)
		{
			// xUnit builds a fresh instance per test, so this setting stays local.
			glyphSet.IsFastContains = fast;

			Assert.Equal(fast, glyphSet.IsFastContains);
			Assert.True(glyphSet.Contains('A'));
			Assert.False(glyphSet.Contains('\u4E00'));
		}

		[Fact]
		public void RemoveAbsentDropsWhatTheFontLacks()
		{
			Assert.Equal("A\n\r\tB", glyphSet.RemoveAbsent("A\u4E00\n\r\tB"));

			char[] outText = new char[6];
			// Reads the four characters from index 1 and writes from index 2; only A and B land,
			// at 2 and 3.
			int written = glyphSet.RemoveAbsent("xA\u4E00\tBy".ToCharArray(), 1, 4, outText, 2);

			Assert.Equal(2, written);
			Assert.Equal("\0\0AB\0\0", new string(outText));
		}

		[Fact]
		public void ReplaceAbsentPutsOneReplacementForEachAbsentCharacter()
		{
			const string text = "A\u4E00\uD83D\uDE80B"; // a surrogate pair for U+1F680

			// The surrogate pair yields one '?', not two.
			Assert.Equal("A??B", glyphSet.ReplaceAbsent(text, '?'));

			char[] outText = new char[6];
			int written = glyphSet.ReplaceAbsent(text.ToCharArray(), 0, text.Length, outText, 1, '?');

			Assert.Equal(4, written);
			Assert.Equal("\0A??B\0", new string(outText));
		}
	}
}
