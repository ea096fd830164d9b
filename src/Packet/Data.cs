/*
 * Builds and parses data packets in a big-endian layout: a two-byte header, a four-byte address,
 * an identifier byte, a two-byte length equal to the value count plus 2, the values, and a
 * two-byte checksum. Parse reads the fields, builds a new Data, and accepts the buffer only if
 * ToArray of that object reproduces it byte for byte. The checksum and the exact buffer length are
 * therefore checked by rebuilding, not by comparing fields one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRL0HA216V2.Packet
{
    internal class Data : Packet
    {
        public ushort Header { get; set; }
        public uint Address { get; set; }
        public byte Identifier { get; set; }
        public byte[] Values { get; set; }

        public Data(ushort Header, uint Address, byte Identifier, byte[] Values)
        {
            this.Header = Header;
            this.Address = Address;
            this.Identifier = Identifier;
            this.Values = Values;
        }

        /// <summary>
        /// The checksum is the 16-bit sum of the identifier, both length bytes and every value; the
        /// header and address are left out. For example, identifier 0x04 with one value 0x05 gives
        /// length 3 and checksum 4 + 0 + 3 + 5 = 12, so the packet ends 0x04 0x00 0x03 0x05 0x00
        /// 0x0C.
        /// </summary>
        public void ToArray(out byte[] Buffer)
        {
            List<byte> _Buffer = new List<byte>();
            _Buffer.Add((byte)(Header >> 8));
            _Buffer.Add((byte)(Header));
            _Buffer.Add((byte)(Address >> 24));
            _Buffer.Add((byte)(Address >> 16));
            _Buffer.Add((byte)(Address >> 8));
            _Buffer.Add((byte)(Address));
            _Buffer.Add(Identifier);
            // A null Values is written as length 2 with no value bytes.
            ushort DataLength = (ushort)((Values == null ? 0 : Values.Length) + 2);
            _Buffer.Add((byte)(DataLength >> 8));
            _Buffer.Add((byte)(DataLength));
            ushort CheckSum = (ushort)(Identifier + (ushort)(DataLength >> 8) + (byte)(DataLength));
            for (int iIndex = 0; Values != null && iIndex < Values.Length; iIndex++)
            {
                _Buffer.Add(Values[iIndex]);
                CheckSum += Values[iIndex];
            }
            _Buffer.Add((byte)(CheckSum >> 8));
            _Buffer.Add((byte)(CheckSum));
            Buffer = _Buffer.ToArray();
            return;
        }

        public static bool Parse(byte[] Buffer, out Data Data)
        {
            try
            {
                // Reversing the bytes before BitConverter reads each field big-endian on a
                // little-endian host.
                ushort Header = BitConverter.ToUInt16(new byte[] { Buffer[1], Buffer[0] }, 0);
                uint Address = BitConverter.ToUInt32(new byte[] { Buffer[5], Buffer[4], Buffer[3], Buffer[2] }, 0);
                byte Identifier = Buffer[6];
                uint DataLength = BitConverter.ToUInt16(new byte[] { Buffer[8], Buffer[7] }, 0);
                byte[] Values = null;
                // Grows Values by one byte per step; when the length field is 2 the loop never
                // runs and Values stays null.
                for(int iIndex = 0; iIndex < DataLength - 2; iIndex++)
                {
                    Values = Values == null ? new byte[0] : Values;
                    Array.Resize<byte>(ref Values, Values.Length + 1);
                    Values[iIndex] = Buffer[(9 + iIndex)];
                }
                ushort CheckSum = BitConverter.ToUInt16(new byte[] { Buffer[((9 + DataLength) - 1)], Buffer[((9 + DataLength) - 2)] }, 0);
                Data = new Data(Header, Address, Identifier, Values);
                byte[] nBuffer = null;
                Data.ToArray(out nBuffer);
                // Any difference makes this comparison fail, whether a wrong checksum, a changed
                // length or extra bytes after the checksum.
                if (nBuffer.SequenceEqual(Buffer))
                    return true;
            }
            catch (Exception ex)
            {
                // Index errors from a buffer shorter than its length field are caught here and end
                // in a false return with Data null.
                Console.WriteLine(ex.Message);
            }
            Data = null;
            return false;
        }

        /// <summary>
        /// Returns the serialized bytes as decimal numbers joined by commas, so a header of 0xEF01
        /// prints as 239,1.
        /// </summary>
        public override string ToString()
        {
            byte[] Buffer = null;
            ToArray(out Buffer);
            return string.Join(",", Buffer);
        }
    }
}
