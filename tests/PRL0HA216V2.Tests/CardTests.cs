/*
 * Checks the card file helpers on files built by CardFile: reading the decoded list, copying a
 * file, and loading it into an SDK.
 */
namespace PRL0HA216V2.Tests
{
	using System.Collections.Generic;
	using System.IO;
	using Xunit;

	public class CardTests
	{
		[Fact]
		public void GetListDecodesTheCardsAndIsNullForAMissingFileOrAnEmptyTable()
		{
			Assert.Equal(new List<string> { "0001234567", "0007654321" },
				Card.GetList(CardFile.Make("0001234567", "0007654321")));
			// A path in a folder that does not exist gives null, not an empty list.
			Assert.Null(Card.GetList(Path.Combine(Path.GetTempPath(), "no-such-folder", "cards.db")));
			// A file whose table has no rows also gives null.
			Assert.Null(Card.GetList(CardFile.Make()));
		}

		[Fact]
		public void CopyToAMissingFileCopiesItAndIntoAnExistingOneAddsTheCards()
		{
			string source = CardFile.Make("0001234567");
			string copy = Path.Combine(Path.GetDirectoryName(source), "copy.db");
			Assert.True(Card.Copy(copy, source));
			Assert.Equal(new List<string> { "0001234567" }, Card.GetList(copy));

			string existing = CardFile.Make("0009999999");
			Assert.True(Card.Copy(existing, source));
			// The existing file keeps its own card first, and the copied card is added after it.
			Assert.Equal(new List<string> { "0009999999", "0001234567" }, Card.GetList(existing));
		}

		[Fact]
		public void LoadFillsCardsFromTheCardFile()
		{
			SDK sdk = new SDK(0xFFFFFFFF, "/dev/null", 9600, 1, CardFile.Make("0001234567"));
			sdk.Load();
			Assert.Equal(new List<string> { "0001234567" }, sdk.Cards);
		}
	}
}
