using System.Drawing;

namespace DMSComms.Graphics
{
    /// <summary>
    /// A graphic as stored on a sign: its table row and its pixels, Pixmap[row][column].
    /// </summary>
    public class DMSGraphics
    {
        public int Index { get; set; }
        public int Number { get; set; }
        public int Id { get; set; }
        public string Name { get; set; } = "";
        public int Height { get; set; }
        public int Width { get; set; }
        public DmsGraphicType Type { get; set; }
        public bool TransparentEnabled { get; set; }
        public DMSColor TransparentColor { get; set; }
        public DMSColor[][] Pixmap { get; set; } = new DMSColor[0][];

        /// <summary>
        /// Bytes the bitmap takes on the sign: three per pixel for 24-bit colour, one otherwise.
        /// </summary>
        public int GetRequiredSizeBytes()
        {
            return Height * Width * (Type == DmsGraphicType.color24bit ? 3 : 1);
        }

        /// <summary>
        /// A 24-bit colour graphic with the bitmap's pixels.
        /// </summary>
        public static DMSGraphics CreateFromBitmap(int number, Bitmap bitmap)
        {
            var graphic = new DMSGraphics
            {
                Number = number,
                Height = bitmap.Height,
                Width = bitmap.Width,
                Type = DmsGraphicType.color24bit,
                Pixmap = new DMSColor[bitmap.Height][]
            };
            for (var y = 0; y < bitmap.Height; y++)
            {
                graphic.Pixmap[y] = new DMSColor[bitmap.Width];
                for (var x = 0; x < bitmap.Width; x++)
                {
                    var pixel = bitmap.GetPixel(x, y);
                    graphic.Pixmap[y][x] = DMSColorUtils.FromRGBColor(pixel.R, pixel.G, pixel.B);
                }
            }

            return graphic;
        }

        public Bitmap CreateBitmap()
        {
            var bitmap = new Bitmap(Width, Height);
            for (var y = 0; y < Height; y++)
            {
                for (var x = 0; x < Width; x++)
                {
                    bitmap.SetPixel(x, y, DMSColorUtils.GetMediaColorFromDMSInt((int)Pixmap[y][x]));
                }
            }

            return bitmap;
        }
    }
}
