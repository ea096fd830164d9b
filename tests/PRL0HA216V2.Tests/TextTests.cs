namespace PRL0HA216V2.Tests
{
	using PRL0HA216V2.PCode;
	using Xunit;

	public class TextTests
	{
		[Fact]
		public void JoiningLettersTakeTheirJoinedForms()
		{
			Assert.Equal(new byte[] { 111, 113 }, Text.ToBytes("بب"));
			// ا joins back but not forward, so the ب after it stays isolated.
			Assert.Equal(new byte[] { 111, 108, 110 }, Text.ToBytes("باب"));
		}

		[Fact]
		public void DigitsUseTheSetOfTheDirection()
		{
			Assert.Equal(new byte[] { 18, 26 }, Text.ToBytes("19", true));
			Assert.Equal(new byte[] { 97, 105 }, Text.ToBytes("19", false));
		}

		[Fact]
		public void BytesWithNoEntryAreDropped()
		{
			Assert.Equal(new byte[] { 34, 35 }, Text.ToBytes("A\tB"));
		}
	}
}
