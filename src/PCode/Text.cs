/*
 * Turns a string into glyph indexes for a custom font, picking for each Arabic-script letter one
 * of up to four forms according to its neighbours. The string is encoded as windows-1256, and each
 * byte is looked up in a table of Character entries by its Base byte and two flags, First and
 * Last. The matching entry's ID is emitted. LTR only changes which IDs the digits receive. A byte
 * with no matching entry produces nothing, so the result can be shorter than the input.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PRL0HA216V2.PCode
{
    /// <summary>
    /// Holds only the static ToBytes method and keeps no state between calls.
    /// </summary>
    abstract class Text
    {
        /// <summary>
        /// LTR defaults to true. The whole table is rebuilt on every call.
        /// </summary>
        public static List<Byte> ToBytes( String Str, Boolean LTR = true )
        {
            // Registers the code-pages provider so that GetEncoding can resolve windows-1256 on
            // .NET runtimes that ship without legacy code pages; without it, that call throws.
            System.Text.Encoding.RegisterProvider( CodePagesEncodingProvider.Instance );
            // The numeric values in the table are windows-1256 codes, so the text must be encoded
            // with this same code page for the lookups to match. For example, 'ب' encodes to 200
            // and finds the entries listed with 200.
            Encoding Encoding = Encoding.GetEncoding( "windows-1256" );

            // The final argument of each entry counts up from 0 across the whole table, and the
            // lookup emits the ID. Control and punctuation characters here have a single entry
            // with both flags false. They therefore never satisfy the neighbour tests below, and
            // they also stop the letters beside them from taking a joined form.
            List<Character> Characters = new List<Character>()
            {
                new Character( '\n', 13, false, false, 0 ),
                new Character( ' ', 32, false, false, 1 ),
                new Character( '!', 33, false, false, 2 ),
                new Character( '"', 34, false, false, 3 ),
                new Character( '#', 35, false, false, 4 ),
                new Character( '$', 36, false, false, 5 ),
                new Character( '%', 37, false, false, 6 ),
                new Character( '&', 38, false, false, 7 ),
                new Character( '\'', 39, false, false, 8 ),
                new Character( '(', 40, false, false, 9 ),
                new Character( ')', 41, false, false, 10 ),
                new Character( '*', 42, false, false, 11 ),
                new Character( '+', 43, false, false, 12 ),
                new Character( ',', 44, false, false, 13 ),
                new Character( '-', 45, false, false, 14 ),
                new Character( '.', 46, false, false, 15 ),
                new Character( '/', 47, false, false, 16 ),
            };

            // With LTR the digits take IDs 17 to 26, between '/' and ':'. Exactly one digit block
            // is ever added, so every digit byte has a single entry and SingleOrDefault cannot see
            // two matches.
            if ( LTR )
            {
                Characters.AddRange( new Character[]
                {
                    new Character( '0', 48, false, false, 17 ),
                    new Character( '1', 49, false, false, 18 ),
                    new Character( '2', 50, false, false, 19 ),
                    new Character( '3', 51, false, false, 20 ),
                    new Character( '4', 52, false, false, 21 ),
                    new Character( '5', 53, false, false, 22 ),
                    new Character( '6', 54, false, false, 23 ),
                    new Character( '7', 55, false, false, 24 ),
                    new Character( '8', 56, false, false, 25 ),
                    new Character( '9', 57, false, false, 26 ),
                } );
            }

            // The printable ASCII characters from ':' to '~' keep IDs 27 to 95 in both modes. IDs
            // 17–26 therefore go unused when LTR is false, and IDs 96–105 go unused when it is
            // true.
            Characters.AddRange( new Character[]
            {
                new Character( ':', 58, false, false, 27 ),
                new Character( ';', 59, false, false, 28 ),
                new Character( '<', 60, false, false, 29 ),
                new Character( '=', 61, false, false, 30 ),
                new Character( '>', 62, false, false, 31 ),
                new Character( '?', 63, false, false, 32 ),

                new Character( '@', 64, false, false, 33 ),

                new Character( 'A', 65, false, false, 34 ),
                new Character( 'B', 66, false, false, 35 ),
                new Character( 'C', 67, false, false, 36 ),
                new Character( 'D', 68, false, false, 37 ),
                new Character( 'E', 69, false, false, 38 ),
                new Character( 'F', 70, false, false, 39 ),
                new Character( 'G', 71, false, false, 40 ),
                new Character( 'H', 72, false, false, 41 ),
                new Character( 'I', 73, false, false, 42 ),
                new Character( 'J', 74, false, false, 43 ),
                new Character( 'K', 75, false, false, 44 ),
                new Character( 'L', 76, false, false, 45 ),
                new Character( 'M', 77, false, false, 46 ),
                new Character( 'N', 78, false, false, 47 ),
                new Character( 'O', 79, false, false, 48 ),
                new Character( 'P', 80, false, false, 49 ),
                new Character( 'Q', 81, false, false, 50 ),
                new Character( 'R', 82, false, false, 51 ),
                new Character( 'S', 83, false, false, 52 ),
                new Character( 'T', 84, false, false, 53 ),
                new Character( 'U', 85, false, false, 54 ),
                new Character( 'V', 86, false, false, 55 ),
                new Character( 'W', 87, false, false, 56 ),
                new Character( 'X', 88, false, false, 57 ),
                new Character( 'Y', 89, false, false, 58 ),
                new Character( 'Z', 90, false, false, 59 ),
                new Character( '[', 91, false, false, 60 ),
                new Character( '\\', 92, false, false, 61 ),
                new Character( ']', 93, false, false, 62 ),
                new Character( '^', 94, false, false, 63 ),
                new Character( '_', 95, false, false, 64 ),
                new Character( '`', 96, false, false, 65 ),

                new Character( 'a', 97, false, false, 66 ),
                new Character( 'b', 98, false, false, 67 ),
                new Character( 'c', 99, false, false, 68 ),
                new Character( 'd', 100, false, false, 69 ),
                new Character( 'e', 101, false, false, 70 ),
                new Character( 'f', 102, false, false, 71 ),
                new Character( 'g', 103, false, false, 72 ),
                new Character( 'h', 104, false, false, 73 ),
                new Character( 'i', 105, false, false, 74 ),
                new Character( 'j', 106, false, false, 75 ),
                new Character( 'k', 107, false, false, 76 ),
                new Character( 'l', 108, false, false, 77 ),
                new Character( 'm', 109, false, false, 78 ),
                new Character( 'n', 110, false, false, 79 ),
                new Character( 'o', 111, false, false, 80 ),
                new Character( 'p', 112, false, false, 81 ),
                new Character( 'q', 113, false, false, 82 ),
                new Character( 'r', 114, false, false, 83 ),
                new Character( 's', 115, false, false, 84 ),
                new Character( 't', 116, false, false, 85 ),
                new Character( 'u', 117, false, false, 86 ),
                new Character( 'v', 118, false, false, 87 ),
                new Character( 'w', 119, false, false, 88 ),
                new Character( 'x', 120, false, false, 89 ),
                new Character( 'y', 121, false, false, 90 ),
                new Character( 'z', 122, false, false, 91 ),
                new Character( '{', 123, false, false, 92 ),
                new Character( '|', 124, false, false, 93 ),
                new Character( '}', 125, false, false, 94 ),
                new Character( '~', 126, false, false, 95 ),
            } );

            // For right-to-left text the same input bytes 48–57 map to IDs 96 to 105 instead of 17
            // to 26. The input is unchanged; only the emitted glyph indexes differ.
            if ( !LTR )
            {
                Characters.AddRange( new Character[]
                {
                    new Character( '0', 48, false, false, 96 ),
                    new Character( '1', 49, false, false, 97 ),
                    new Character( '2', 50, false, false, 98 ),
                    new Character( '3', 51, false, false, 99 ),
                    new Character( '4', 52, false, false, 100 ),
                    new Character( '5', 53, false, false, 101 ),
                    new Character( '6', 54, false, false, 102 ),
                    new Character( '7', 55, false, false, 103 ),
                    new Character( '8', 56, false, false, 104 ),
                    new Character( '9', 57, false, false, 105 ),
                } );
            }

            // Arabic-script letters, with up to four entries each, one for each combination of the
            // two flags. 'ب' has all four (IDs 110 to 113), so it can join on both sides. Letters
            // such as 'د', 'ر' and 'و' have only two entries, and 'ء' and 'آ' have one. The
            // neighbour tests below check only which flagged entries a byte has, so a letter with
            // fewer entries also limits the form its neighbours can take. 'ئ' has entries only
            // with the first flag set.
            Characters.AddRange( new Character[]
            {
                new Character( '؟', 191, false, false, 106 ),

                new Character( 'آ', 194, false, false, 107 ),

                new Character( 'ا', 199, true, false, 108 ),
                new Character( 'ا', 199, false, false, 109 ),

                new Character( 'ب', 200,  false, false, 110 ),
                new Character( 'ب', 200,  false,  true, 111 ),
                new Character( 'ب', 200,   true,  true, 112 ),
                new Character( 'ب', 200,   true, false, 113 ),

                new Character( 'پ', 129,  false, false, 114 ),
                new Character( 'پ', 129,  false,  true, 115 ),
                new Character( 'پ', 129,   true,  true, 116 ),
                new Character( 'پ', 129,   true, false, 117 ),

                new Character( 'ت', 202,  false, false, 118 ),
                new Character( 'ت', 202,  false,  true, 119 ),
                new Character( 'ت', 202,   true,  true, 120 ),
                new Character( 'ت', 202,   true, false, 121 ),

                new Character( 'ث', 203,  false, false, 122 ),
                new Character( 'ث', 203,  false,  true, 123 ),
                new Character( 'ث', 203,   true,  true, 124 ),
                new Character( 'ث', 203,   true, false, 125 ),

                new Character( 'ج', 204,  false, false, 126 ),
                new Character( 'ج', 204,  false,  true, 127 ),
                new Character( 'ج', 204,   true,  true, 128 ),
                new Character( 'ج', 204,   true, false, 129 ),

                new Character( 'چ', 141,  false, false, 130 ),
                new Character( 'چ', 141,  false,  true, 131 ),
                new Character( 'چ', 141,   true,  true, 132 ),
                new Character( 'چ', 141,   true, false, 133 ),

                new Character( 'ح', 205,  false, false, 134 ),
                new Character( 'ح', 205,  false,  true, 135 ),
                new Character( 'ح', 205,   true,  true, 136 ),
                new Character( 'ح', 205,   true, false, 137 ),

                new Character( 'خ', 206,  false, false, 138 ),
                new Character( 'خ', 206,  false,  true, 139 ),
                new Character( 'خ', 206,   true,  true, 140 ),
                new Character( 'خ', 206,   true, false, 141 ),

                new Character( 'د', 207, false, false, 142 ),
                new Character( 'د', 207,  true, false, 143 ),

                new Character( 'ذ', 208, false, false, 144 ),
                new Character( 'ذ', 208,  true, false, 145 ),

                new Character( 'ر', 209, false, false, 146 ),
                new Character( 'ر', 209,  true, false, 147 ),

                new Character( 'ز', 210, false, false, 148 ),
                new Character( 'ز', 210,  true, false, 149 ),

                new Character( 'ژ', 142, false, false, 150 ),
                new Character( 'ژ', 142,  true, false, 151 ),

                new Character( 'س', 211, false, false, 152 ),
                new Character( 'س', 211, false,  true, 153 ),
                new Character( 'س', 211,  true,  true, 154 ),
                new Character( 'س', 211,  true, false, 155 ),

                new Character( 'ش', 212, false, false, 156 ),
                new Character( 'ش', 212, false,  true, 157 ),
                new Character( 'ش', 212,  true,  true, 158 ),
                new Character( 'ش', 212,  true, false, 159 ),

                new Character( 'ص', 213, false, false, 160 ),
                new Character( 'ص', 213, false,  true, 161 ),
                new Character( 'ص', 213,  true,  true, 162 ),
                new Character( 'ص', 213,  true, false, 163 ),

                new Character( 'ض', 214, false, false, 164 ),
                new Character( 'ض', 214, false,  true, 165 ),
                new Character( 'ض', 214,  true,  true, 166 ),
                new Character( 'ض', 214,  true, false, 167 ),

                new Character( 'ط', 216, false, false, 168 ),
                new Character( 'ط', 216, false,  true, 169 ),
                new Character( 'ط', 216,  true,  true, 170 ),
                new Character( 'ط', 216,  true, false, 171 ),

                new Character( 'ظ', 217, false, false, 172 ),
                new Character( 'ظ', 217, false,  true, 173 ),
                new Character( 'ظ', 217,  true,  true, 174 ),
                new Character( 'ظ', 217,  true, false, 175 ),

                new Character( 'ع', 218, false, false, 176 ),
                new Character( 'ع', 218, false,  true, 177 ),
                new Character( 'ع', 218,  true,  true, 178 ),
                new Character( 'ع', 218,  true, false, 179 ),

                new Character( 'غ', 219, false, false, 180 ),
                new Character( 'غ', 219, false,  true, 181 ),
                new Character( 'غ', 219,  true,  true, 182 ),
                new Character( 'غ', 219,  true, false, 183 ),

                new Character( 'ف', 221, false, false, 184 ),
                new Character( 'ف', 221, false,  true, 185 ),
                new Character( 'ف', 221,  true,  true, 186 ),
                new Character( 'ف', 221,  true, false, 187 ),

                new Character( 'ق', 222, false, false, 188 ),
                new Character( 'ق', 222, false,  true, 189 ),
                new Character( 'ق', 222,  true,  true, 190 ),
                new Character( 'ق', 222,  true, false, 191 ),

                new Character( 'ک', 152, false, false, 192 ),
                new Character( 'ک', 152, false,  true, 193 ),
                new Character( 'ک', 152,  true,  true, 194 ),
                new Character( 'ک', 152,  true, false, 195 ),

                new Character( 'گ', 144,  false, false, 196 ),
                new Character( 'گ', 144,  false,  true, 197 ),
                new Character( 'گ', 144,   true,  true, 198 ),
                new Character( 'گ', 144,   true, false, 199 ),

                new Character( 'ل', 225, false, false, 200 ),
                new Character( 'ل', 225, false,  true, 201 ),
                new Character( 'ل', 225,  true,  true, 202 ),
                new Character( 'ل', 225,  true, false, 203 ),

                new Character( 'م', 227,  false, false, 204 ),
                new Character( 'م', 227,  false,  true, 205 ),
                new Character( 'م', 227,   true,  true, 206 ),
                new Character( 'م', 227,   true, false, 207 ),

                new Character( 'ن', 228, false, false, 208 ),
                new Character( 'ن', 228, false,  true, 209 ),
                new Character( 'ن', 228,  true,  true, 210 ),
                new Character( 'ن', 228,  true, false, 211 ),

                new Character( 'و', 230, false, false, 212 ),
                new Character( 'و', 230, true, false, 213 ),

                new Character( 'ه', 229, false, false, 214 ),
                new Character( 'ه', 229, false,  true, 215 ),
                new Character( 'ه', 229,  true,  true, 216 ),
                new Character( 'ه', 229,  true, false, 217 ),

                new Character( 'ی', 237, false, false, 218 ),
                new Character( 'ی', 237, false,  true, 219 ),
                new Character( 'ی', 237,  true,  true, 220 ),
                new Character( 'ی', 237,  true, false, 221 ),

                new Character( 'ء', 193, false, false, 222 ),
                new Character( 'ئ', 198,  true, false, 223 ),
                new Character( 'ئ', 198,  true,  true, 224 ),
            } );


            // The code page is single-byte, so each character becomes one byte; Index walks
            // characters, and Back and Next are the codes of the neighbouring characters. A null
            // Str makes GetBytes throw, and an empty one yields an empty list.
            Byte[] Data = Encoding.GetBytes( Str );

            List<Byte> Bytes = new List<byte>();

            // Each byte triggers several linear scans of the table, so the cost grows with table
            // size times input length.
            for ( int Index = 0; Data != null && Index < Data.Length; Index++ )
            {
                // At the ends of the string the neighbours are null, so the first byte never takes
                // a First form and the last byte never takes a Last form.
                Byte? Back = ( Index > 0 ) ? ( Byte? ) Data[ Index - 1 ] : null;
                Byte? Next = ( Index < Data.Length - 1 ) ? ( Byte? ) Data[ Index + 1 ] : null;

                Boolean First = false;
                Boolean Last = false;

                // First is set when this byte has some entry with First true and the previous byte
                // has some entry with Last true. Example "بب": for the second 'ب', Back is 200,
                // which has Last entries, and 200 also has First entries, so First becomes true.
                if ( Back != null && Characters.Where( C => ( C.Base == Data[ Index ] && C.First == true ) ).ToList().Count > 0 && Characters.Where( C => ( C.Base == Back && C.Last == true ) ).ToList().Count > 0 )
                {
                    First = true;
                }

                // This is the mirror test toward the next byte: Last is set when this byte has a
                // Last entry and the next byte has a First entry. In "ببب" the outer letters get
                // one flag each and the middle one gets both. Only the existence of those forms is
                // checked, not which form the neighbour ends up using.
                if ( Next != null && Characters.Where( C => ( C.Base == Data[ Index ] && C.Last == true ) ).ToList().Count > 0 && Characters.Where( C => ( C.Base == Next && C.First == true ) ).ToList().Count > 0 )
                {
                    Last = true;
                }

                // This is an exact match on the byte and both flags. It returns null when that
                // combination is missing, for example for any byte that is not in the table. The
                // table never lists the same byte and flag pair twice, so at most one entry
                // matches.
                Character Character = Characters.Where( C => ( 
                    C.Base == Data[ Index ] && 
                    C.First == First && 
                    C.Last == Last 
                )).SingleOrDefault();

                // An unmatched byte is skipped rather than replaced, so output positions no longer
                // line up one-to-one with input characters.
                if ( Character != null )
                {
                    Bytes.Add( Character.ID );
                }
            }

            return Bytes;
        }
    }
}
