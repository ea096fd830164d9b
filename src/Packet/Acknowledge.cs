/*
 * Serializes and validates acknowledgement frames, laid out big-endian as header (2 bytes),
 * address (4), identifier (1), length (2), confirmation (1), the parameters, then a 16-bit
 * checksum. Parse decodes the fields, rebuilds a frame from them with ToArray, and accepts the
 * input only when the two match byte for byte. That comparison checks the checksum and the total
 * size in one step.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRL0HA216V2.Packet
{
    class Acknowledge : Packet
    {
        public UInt16   Header { get; set; }
        public UInt32  Address { get; set; }
        public Byte Identifier { get; set; }
        public Byte Confirmation { get; set; }

        public Byte[] Parameters { get; set; }

        public Acknowledge( UInt16 Header, UInt32 Address, Byte Identifier, Byte Confirmation, Byte[] Parameters )
        {
            this.Header = Header;
            this.Address = Address;
            this.Identifier = Identifier;
            this.Confirmation = Confirmation;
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

            // Length counts the confirmation byte, the parameters and the two checksum bytes, so 2
            // parameters give 5.
            UInt16 Length = ( UInt16 ) ( ( Parameters != null ) ? Parameters.Length + 3 : 3 );

            Bytes.Add( ( Byte ) ( Length >> 8 ) );
            Bytes.Add( ( Byte ) ( Length >> 0 ) );

            Bytes.Add( Confirmation );

            // The checksum is the wrapping 16-bit sum of the identifier, both length bytes, the
            // confirmation and the parameters; the header and address are left out. With
            // identifier 1, confirmation 0 and no parameters, the sum is 1 + 0 + 3 + 0 = 4, sent
            // as 0x00 0x04.
            UInt16 CheckSum = ( UInt16 ) ( Identifier + ( Byte )( Length >> 8 ) + ( Byte )( Length >> 0 ) + Confirmation );

            for ( int i = 0; Parameters != null && i < Parameters.Length; i++ )
            {
                Bytes.Add( Parameters[ i ] );
                CheckSum += Parameters[ i ];
            }

            Bytes.Add( ( Byte ) ( CheckSum >> 8 ) );
            Bytes.Add( ( Byte ) ( CheckSum >> 0 ) );

            Buffer = Bytes.ToArray();
        }

        public static Boolean Parse( Byte[] Buffer, out Acknowledge Acknowledge )
        {
            try
            {
                UInt16   Header = BitConverter.ToUInt16( new Byte[] { Buffer[ 1 ], Buffer[ 0 ] }, 0 );
                UInt32  Address = BitConverter.ToUInt32( new Byte[] { Buffer[ 5 ], Buffer[ 4 ], Buffer[ 3 ], Buffer[ 2 ] }, 0 );
                Byte Identifier = Buffer[ 6 ];

                UInt32 Length = BitConverter.ToUInt16( new Byte[] { Buffer[ 8 ], Buffer[ 7 ] }, 0 );

                Byte Confirmation = Buffer[ 9 ];

                Byte[] Parameters = null;

                // Parameters start at offset 10. With Length 3 the loop does not run and
                // Parameters stays null, which ToArray treats as empty.
                for ( int i = 0; i < ( Length - 3 ); i++ )
                {
                    Parameters = ( Parameters == null ) ? new byte[ 0 ] : Parameters;
                    Array.Resize( ref Parameters, Parameters.Length + 1 );
                    Parameters[ i ] = Buffer[ i + 10 ];
                }

                UInt16 CheckSum = BitConverter.ToUInt16( new Byte[] { Buffer[ ( 10 + Length - 2 ) ], Buffer[ ( 10 + Length - 3 ) ] }, 0 );

                Acknowledge = new Acknowledge( Header, Address, Identifier, Confirmation, Parameters );

                Byte[] Temp = null;
                Acknowledge.ToArray( out Temp );

                // Extra trailing bytes or a wrong checksum make this comparison fail. A buffer
                // shorter than its stated length throws an index error inside the try, and Parse
                // then also returns false.
                if ( Enumerable.SequenceEqual( Temp, Buffer ) )
                {
                    return true;
                }
            }
            catch ( Exception E )
            {
                Console.WriteLine( E.Message );
            }

            Acknowledge = null;
            return false;
        }

        public override String ToString()
        {
            Byte[] Bytes;
            ToArray( out Bytes );

            return String.Join( ",", Bytes );
        }
    }
}
