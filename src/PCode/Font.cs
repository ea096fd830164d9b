/*
 * Cuts a font sheet into glyph bitmaps and renders them as C source for a byte array.
 * ConvertToList slices a 16×16 grid of cells and trims each one to its inked columns with Clean.
 * ConvertToBytes then writes one width byte per glyph, followed by each glyph's rows packed one
 * bit per pixel. The data pass casts every Image back to Bitmap, so the list from ConvertToList is
 * the expected input.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace PRL0HA216V2.PCode
{
    class Font
    {
        /// <summary>
        /// Each cell is Width × Heigth pixels, cells are separated by one-pixel lines, and the
        /// first cell sits at (1,1). With Width 8 and Heigth 12, the cell in row 1, column 2 starts
        /// at X = 1 + 2·9 = 19 and Y = 1 + 13 = 14. The result always holds 256 images in row-major
        /// order.
        /// </summary>
        public static List<Image> ConvertToList( Image Source, int Width, int Heigth )
        {
            List<Image> Images = new List<Image>();

            int X = 1;
            int Y = 1;
            using Bitmap Bitmap = new Bitmap( Source );

            for ( int i = 0; i < 16; i++ )
            {
                for ( int j = 0; j < 16; j++ )
                {
                    Rectangle Rectangle = new Rectangle( X, Y, Width, Heigth );

                    using ( Bitmap Cell = Bitmap.Clone( Rectangle, Bitmap.PixelFormat ) )
                        Images.Add( Clean( Cell, Width, Heigth ) );

                    X += Width + 1;
                }

                X =  1;
                Y += Heigth + 1;
            }

            return Images;
        }

        /// <summary>
        /// Finds the leftmost and rightmost columns that contain a pure black pixel (alpha is
        /// ignored) and returns that span at full height. For example, black only in columns 2 to 5
        /// gives a 4-pixel-wide glyph. A cell with no black pixel keeps Left = Right = 0 and comes
        /// back one column wide.
        /// </summary>
        public static Bitmap Clean( Bitmap Bitmap, int Width, int Heigth )
        {
            int Left = 0;
            int Right = 0;

            int RightFound = 0;
            int LeftFound = 0;

            for ( int j = 0; LeftFound == 0 && j < Width; j++ )
            {
                for ( int k = 0; k < Heigth; k++ )
                {
                    Color Color = Bitmap.GetPixel( j, k );

                    if ( Color.R == 0 && Color.G == 0 && Color.B == 0 )
                    {
                        Left = j;
                        LeftFound = 1;
                        break;
                    }
                }
            }

            for ( int l = Width - 1; RightFound == 0 && l >= 0; l-- )
            {
                for ( int m = 0; m < Heigth; m++ )
                {
                    Color Color = Bitmap.GetPixel( l, m );

                    if ( Color.R == 0 && Color.G == 0 && Color.B == 0 )
                    {
                        Right = l;
                        RightFound = 1;
                        break;
                    }
                }
            }

            Rectangle Rectangle = new Rectangle( Left, 0, Right - Left + 1, Heigth );

            return Bitmap.Clone( Rectangle, Bitmap.PixelFormat );
        }

        /// <summary>
        /// Widths are written as hex bytes, 16 per line, in the same order as the data lines, so
        /// entry i of the size table belongs to glyph i. Each glyph's bytes go on a line of their
        /// own, with no comma after the last glyph.
        /// </summary>
        public static String ConvertToBytes( List<Image> Images )
        {
            StringBuilder Text = new StringBuilder();

            Text.Append( "const uint8_t Font[] PROGMEM =\r\n" );
            Text.Append( "{\r\n" );

            Text.Append( "/*-------------------------------------------------------[Size]-------------------------------------------------------*/\r\n" );

            for ( int i = 0; Images != null && i < Images.Count; i++ )
            {
                Text.Append( String.Format( "0x{0:X2}", Images[ i ].Width ) + "," );

                if ( ( i + 1 ) % 16 == 0 )
                {
                    Text.Append( "\r\n" );
                }
            }
            
            Text.Append( "/*-------------------------------------------------------[Data]-------------------------------------------------------*/\r\n" );

            for ( int i = 0; Images != null && i < Images.Count; i++ )
            {
                List<String> Bytes = ConvertToBytes( ( Bitmap ) Images[ i ] );
                Text.Append( String.Join( ",", Bytes.ToArray() ) + ( ( i < Images.Count - 1 ) ? ",\r\n" : "\r\n" ) );
            }

            Text.Append( "}" );

            return Text.ToString();
        }

        /// <summary>
        /// Packs each row most significant bit first, 8 pixels per byte, and pads a partial last
        /// byte with zero bits. A 10-pixel row gives two bytes, and the second byte holds pixels 8
        /// and 9 in bits 7 and 6.
        /// </summary>
        public static List<String> ConvertToBytes( Bitmap Bitmap )
        {
            List<String> Bytes = new List<String>();

            for ( int i = 0; i < Bitmap.Height; i++ )
            {
                Byte B = 0;

                for ( int j = 0, k = 7; j < Bitmap.Width; j++, k-- )
                {
                    Color Color = Bitmap.GetPixel( j, i );

                    if ( Color.R == Color.Black.R && Color.G == Color.Black.G && Color.B == Color.Black.B )
                    {
                        B = ( Byte ) ( Math.Pow( 2, k ) + B );
                    }

                    if ( k == 0 || j == Bitmap.Width - 1 )
                    {
                        Bytes.Add( String.Format( "0x{0:X2}", B ) );

                        B = 0;
                        // This is 8, not 7, because the loop's k-- runs next, so the following
                        // byte starts at bit 7.
                        k = 8;
                    }
                }
            }

            return Bytes;
        }
    }
}
