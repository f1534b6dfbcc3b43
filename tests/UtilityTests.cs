/*
 * Pins down the Utility helpers that CFLink uses on response headers: sign extension of
 * three-digit codes, the 12-bit range of the reverse conversion, hex checks and byte joining.
 */
using MelviLio;
using Xunit;

namespace CFFile.Tests
{
	public class UtilityTests
	{
		[Fact]
		public void ToSigned12bitExtendsTheSignAndCutsLongerStrings()
		{
			Assert.Equal(0, Utility.ToSigned12bit("000"));
			Assert.Equal(2047, Utility.ToSigned12bit("7FF"));
			Assert.Equal(-2048, Utility.ToSigned12bit("800"));
			// 0xD01 is 3329, and 3329 - 4096 gives -767, the end-of-file code seen in LinkTests.
			Assert.Equal(-767, Utility.ToSigned12bit("D01"));
			Assert.Equal(-1, Utility.ToSigned12bit("fff"));
			Assert.Equal(0, Utility.ToSigned12bit("1FFF"));
		}

		[Fact]
		public void Signed12bitToStringGivesThreeDigitsInRangeAndNullOutside()
		{
			Assert.Equal("000", Utility.Signed12bitToString(0));
			Assert.Equal("7FF", Utility.Signed12bitToString(2047));
			Assert.Equal("800", Utility.Signed12bitToString(-2048));
			Assert.Equal("FFF", Utility.Signed12bitToString(-1));
			// 2048 and -2049 lie just outside -2048..2047.
			Assert.Null(Utility.Signed12bitToString(2048));
			Assert.Null(Utility.Signed12bitToString(-2049));
		}

		[Fact]
		public void IsHexDigitStringTakesHexDigitsOnly()
		{
			Assert.True(Utility.IsHexDigitString("09afAF"));
			// An empty string passes, which is why CFLink also requires a header longer than three
			// characters.
			Assert.True(Utility.IsHexDigitString(""));
			Assert.False(Utility.IsHexDigitString("0G"));
			Assert.False(Utility.IsHexDigitString("0 1"));
		}

		[Fact]
		public void JointByteArrayAndStringToByteArray()
		{
			Assert.Equal(new byte[] { 1, 2, 3 }, Utility.JointByteArray(new byte[] { 1 }, new byte[] { 2, 3 }));
			// Each character keeps only its low byte, so U+0141 becomes 0x41.
			Assert.Equal(new byte[] { 0x57, 0x0A, 0xFF, 0x41 }, Utility.StringToByteArray("W\n\u00FF\u0141"));
		}
	}
}
