/*
 * Checks the frame types on byte arrays alone: how Command lays out its fields, and that
 * Acknowledge and Data parse back their own frames but reject damaged ones.
 */
namespace PRL0HA216V2.Tests
{
	using System;
	using System.Linq;
	using PRL0HA216V2.Packet;
	using Xunit;

	public class PacketTests
	{
		[Fact]
		public void CommandToArrayWritesBigEndianFieldsAndChecksum()
		{
			byte[] buffer;
			// The length field 5 counts the instruction, the two body bytes and the two checksum
			// bytes.
			new Command(0xEF01, 0x01020304, 0x01, 0x0B, new byte[] { 2, 5 }).ToArray(out buffer);
			// checksum = 1 + 0 + 5 + 0x0B + 2 + 5
			Assert.Equal(new byte[] { 0xEF, 0x01, 1, 2, 3, 4, 0x01, 0, 5, 0x0B, 2, 5, 0, 24 }, buffer);
		}

		[Fact]
		public void AcknowledgeParseTakesGoodFrameAndRejectsBadOnes()
		{
			byte[] good;
			// Identifier 0x02 marks an acknowledge; confirmation 3 comes with the two parameter
			// bytes 0 and 19.
			new Acknowledge(0xEF01, 0xFFFFFFFF, 0x02, 0x03, new byte[] { 0, 19 }).ToArray(out good);
			Acknowledge ack;
			Assert.True(Acknowledge.Parse(good, out ack));
			Assert.Equal(3, ack.Confirmation);
			Assert.Equal(new byte[] { 0, 19 }, ack.Parameters);

			// Each damaged frame must fail to parse and leave the out value null.
			foreach (byte[] bad in Broken(good))
			{
				Assert.False(Acknowledge.Parse(bad, out ack));
				Assert.Null(ack);
			}
		}

		[Fact]
		public void DataParseTakesGoodFrameAndRejectsBadOnes()
		{
			byte[] good;
			new Data(0xEF01, 0xFFFFFFFF, 0x04, new byte[] { 7, 8, 9 }).ToArray(out good);
			// 14 bytes are the 9 bytes of header, address, identifier and length, the 3 values and
			// the 2 checksum bytes.
			Assert.Equal(14, good.Length);
			Data data;
			Assert.True(Data.Parse(good, out data));
			Assert.Equal(new byte[] { 7, 8, 9 }, data.Values);

			foreach (byte[] bad in Broken(good))
			{
				Assert.False(Data.Parse(bad, out data));
				Assert.Null(data);
			}
		}

		// A bad checksum, a wrong length field and a short buffer.
		private static byte[][] Broken(byte[] good)
		{
			byte[] checksum = (byte[])good.Clone();
			checksum[checksum.Length - 1]++;
			byte[] length = (byte[])good.Clone();
			// Byte 8 is the low byte of the length field, so the frame now declares one byte fewer
			// than it holds.
			length[8]--;
			return new[] { checksum, length, good.Take(good.Length - 1).ToArray() };
		}
	}
}
