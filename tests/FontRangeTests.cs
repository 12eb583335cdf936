/*
 * FontRange(0x41, 26) covers 0x41 through 0x5A; the count sets an exclusive end at 0x5B.
 */
using Xunit;

namespace Shared.Tests
{
	public class FontRangeTests
	{
		[Fact]
		public void FontRangeEndIsExclusive()
		{
			FontRange range = new FontRange(0x41, 26);

			Assert.False(range.Contains(0x40));
			Assert.True(range.Contains(0x41));
			Assert.True(range.Contains(0x5A));
			Assert.False(range.Contains(0x5B));
		}
	}
}
