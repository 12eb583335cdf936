/*
 * GetNumberMask pads to five zeros, adding one per digit beyond: 123456 gets six.
 */
using Xunit;

namespace Shared.Tests
{
	public class UtilitiesTests
	{
		[Fact]
		public void GetNumberMaskUsesFiveZerosAtLeastAndOneADigitPastThat()
		{
			Assert.Equal("00000", Utilities.GetNumberMask(7));
			Assert.Equal("00000", Utilities.GetNumberMask(99999));
			Assert.Equal("000000", Utilities.GetNumberMask(123456));
		}
	}
}
