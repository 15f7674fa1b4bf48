using GarlaFen;
using Xunit;

namespace Tests
{
	public class RFIDTagTests
	{
		[Fact]
		public void Reads15DigitTag()
		{
			RFIDTag tag = RFIDTag.FromString("982000123456789");
			Assert.Equal(982, tag.CCode);
		}
	}
}
