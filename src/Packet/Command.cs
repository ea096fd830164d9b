/*
 * Serializes command frames in the same big-endian layout as acknowledgements, with an instruction
 * byte at offset 9 where the confirmation would be. Only building is done here, not parsing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRL0HA216V2.Packet
{
    class Command : Packet
    {
        public UInt16   Header { get; set; }
        public UInt32  Address { get; set; }
        public Byte Identifier { get; set; }
        public Byte Instruction { get; set; }

        public Byte[] Parameters { get; set; }

        public Command( UInt16 Header, UInt32 Address, Byte Identifier, Byte Instruction, Byte[] Parameters )
        {
            this.Header = Header;
            this.Address = Address;
            this.Identifier = Identifier;
            this.Instruction = Instruction;
            this.Parameters = Parameters;
        }

        public void ToArray( out Byte[] Buffer )
        {
            List<Byte> Bytes = new List<Byte>();

            Bytes.Add( ( Byte ) ( Header >> 8 ) );
            Bytes.Add( ( Byte ) ( Header >> 0 ) );

            Bytes.Add( ( Byte ) ( Address >> 24 ) );
            Bytes.Add( ( Byte ) ( Address >> 16 ) );
            Bytes.Add( ( Byte ) ( Address >> 8 ) );
            Bytes.Add( ( Byte ) ( Address >> 0 ) );

            Bytes.Add( Identifier );

            // Length covers the instruction, the parameters and the two checksum bytes, so a
            // command with no parameters has length 3.
            UInt16 Length = ( UInt16 ) ( ( Parameters != null ? Parameters.Length : 0 ) + 3 );

            Bytes.Add( ( Byte ) ( Length >> 8 ) );
            Bytes.Add( ( Byte ) ( Length >> 0 ) );

            Bytes.Add( Instruction );

            // The checksum is the wrapping 16-bit sum from the identifier through the last
            // parameter; the header and address are not summed.
            UInt16 CheckSum = ( UInt16 ) ( Identifier + ( Byte ) ( Length >> 8 ) + ( Byte ) ( Length >> 0 ) + Instruction );

            for ( int i = 0; Parameters != null && i < Parameters.Length; i++ )
            {
                Bytes.Add( Parameters[ i ] );
                CheckSum += Parameters[ i ];
            }

            Bytes.Add( ( Byte ) ( CheckSum >> 8 ) );
            Bytes.Add( ( Byte ) ( CheckSum >> 0 ) );

            Buffer = Bytes.ToArray();
        }

        /// <summary>
        /// Each byte is shown as a decimal number, separated by commas.
        /// </summary>
        public override String ToString()
        {
            Byte[] Bytes;
            ToArray( out Bytes );

            return String.Join( ",", Bytes );
        }
    }
}
