/*
 * Table-driven tests for RFIDTag.FromString, checking how each accepted text form prints in a
 * given RfidDisplayFormat and whether a trailing timestamp was read, plus inputs that must parse
 * to RFIDTag.Empty.
 */
using System;
using GarlaFen;
using Xunit;

namespace Tests
{
	public class RFIDTagTests
	{
		/// <summary>
		/// Twelve trailing digits such as "150314123045" are read as 2015-03-14 12:30:45 and left
		/// out of the printed number; "123456789" plus a timestamp prints as AVID*123*456*789.
		/// </summary>
		[Theory]
		[InlineData("982000123456789", RfidDisplayFormat._15Digit, "982000123456789", false)]
		[InlineData("0982000123456789", RfidDisplayFormat._16Digit, "982 000123456789", false)]
		[InlineData("982 000123456789 150314123045", RfidDisplayFormat._16Digit, "982 000123456789", true)]
		[InlineData("A 00000 0 0982 000079862582", RfidDisplayFormat._27Digit, "A 00000 0 0982 000079862582", false)]
		[InlineData("A 00000 0 0982 000079862582 150314123045", RfidDisplayFormat._27Digit, "A 00000 0 0982 000079862582", true)]
		[InlineData("999000123456789", RfidDisplayFormat.Hex, "8000F9C0075BCD15", false)]
		[InlineData("\x021104000999000012345678", RfidDisplayFormat._15Digit, "999000012345678", false)]
		[InlineData("123456789A", RfidDisplayFormat._16Digit, "123456789A", false)]
		[InlineData("123456789A150314123045", RfidDisplayFormat._16Digit, "123456789A", true)]
		[InlineData("AVID*123*456*789", RfidDisplayFormat._16Digit, "AVID*123*456*789", false)]
		[InlineData("123456789150314123045", RfidDisplayFormat._16Digit, "AVID*123*456*789", true)]
		[InlineData("TR 12-3456-789A", RfidDisplayFormat._16Digit, "TR 12-3456-789A", false)]
		[InlineData("TR 12-3456-789A 150314123045", RfidDisplayFormat._16Digit, "TR 12-3456-789A", true)]
		public void ReadsAndPrintsEachFormat(string input, RfidDisplayFormat format, string expected, bool timed)
		{
			RFIDTag tag = RFIDTag.FromString(input);

			Assert.Equal(expected, tag.ToString(format));
			// Untimed inputs must leave Timestamp null, not a default date.
			Assert.Equal(timed ? new DateTime(2015, 3, 14, 12, 30, 45) : (DateTime?)null, tag.Timestamp);
		}

		[Theory]
		[InlineData("98200012345")]
		[InlineData("98200012345678X")]
		[InlineData("12345678Z")]
		[InlineData("123456789Z")]
		[InlineData("AVID*123*456")]
		[InlineData("TR 12-3456")]
		[InlineData("TR 12-3456-789G")]
		[InlineData("AVID*123*456*78X")]
		public void RejectsMalformedInput(string input)
		{
			// RFIDTag.Empty is compared by Assert.Equal, so a rejected input must yield a value
			// equal to it rather than throw.
			Assert.Equal(RFIDTag.Empty, RFIDTag.FromString(input));
		}
	}
}
