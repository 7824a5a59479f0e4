using System;
using System.Drawing;

namespace DMSComms.Graphics
{
    /// <summary>
    /// One page of a rendered message: a grid of DMSColor values, Pixmap[row][column], and how the
    /// page is drawn as a picture of the sign face.
    /// </summary>
    public class GraphicPage
    {
        public enum PixelShape
        {
            rectangle,
            circular
        }

        public GraphicPage(int heightPixels, int widthPixels, DMSColor backgroundColor)
        {
            HeightPixels = heightPixels;
            WidthPixels = widthPixels;
            BackgroundColor = backgroundColor;
            Pixmap = new int[heightPixels][];
            for (var i = 0; i < heightPixels; i++)
            {
                Pixmap[i] = new int[widthPixels];
            }

            ClearPixmap(backgroundColor);
        }

        public int HeightPixels { get; }
        public int WidthPixels { get; }
        public int[][] Pixmap { get; }
        public DMSColor BackgroundColor { get; set; }
        public bool Used { get; set; }
        public string PageMulti { get; set; } = "";
        public int PageOnTime { get; set; }
        public int PageOffTime { get; set; }
        public PixelShape PixelType { get; set; } = PixelShape.rectangle;
        public Color BeaconRGBColor { get; set; } = Color.Yellow;
        public Color FrameColor { get; set; } = Color.FromArgb(0xFF, 0x0C, 0x0C, 0x0C);

        /// <summary>
        /// Width over height of the whole face in the picture.
        /// </summary>
        public float DesiredAspectRatio { get; set; } = 1.6f;

        /// <summary>
        /// Picture pixels per sign pixel, downwards.
        /// </summary>
        public int PixelHeight { get; set; } = 8;

        public void ClearPixmap(DMSColor color)
        {
            foreach (var row in Pixmap)
            {
                for (var j = 0; j < row.Length; j++)
                {
                    row[j] = (int)color;
                }
            }
        }

        /// <summary>
        /// Copies a pixmap in with its top-left at the zero-based row and column; what falls off
        /// the page is dropped.
        /// </summary>
        public void CopyIn(int row, int col, int[][] pixmap)
        {
            for (var r = 0; r < pixmap.Length && row + r < HeightPixels; r++)
            {
                for (var c = 0; c < pixmap[r].Length && col + c < WidthPixels; c++)
                {
                    Pixmap[row + r][col + c] = pixmap[r][c];
                }
            }
        }

        /// <summary>
        /// Draws the face: each sign pixel is a cell PixelHeight high and wide enough that the face
        /// keeps DesiredAspectRatio, less gridSizePixels of frame between cells, inside a border
        /// one cell thick. Lit beacons are drawn in the top corners of the border. With pageOff
        /// every pixel shows the background colour, as during the page's off time.
        /// </summary>
        public PageImage CreatePageImage(BeaconDrawState beaconState, bool pageOff, int gridSizePixels)
        {
            var cellHeight = Math.Max(PixelHeight, 1);
            var faceHeight = HeightPixels * cellHeight;
            var cellWidth = WidthPixels > 0 ? Math.Max((int)(faceHeight * DesiredAspectRatio) / WidthPixels, 3) : 3;
            var gap = Math.Max(0, Math.Min(gridSizePixels, Math.Min(cellWidth, cellHeight) - 1));

            var bitmap = new Bitmap(WidthPixels * cellWidth + 2 * cellHeight, faceHeight + 2 * cellHeight);
            using (var g = System.Drawing.Graphics.FromImage(bitmap))
            using (var brush = new SolidBrush(FrameColor))
            {
                g.FillRectangle(brush, 0, 0, bitmap.Width, bitmap.Height);
                for (var i = 0; i < HeightPixels; i++)
                {
                    for (var j = 0; j < WidthPixels; j++)
                    {
                        brush.Color = DMSColorUtils.GetMediaColorFromDMSInt(pageOff ? (int)BackgroundColor : Pixmap[i][j]);
                        var rect = new Rectangle(cellHeight + j * cellWidth, cellHeight + i * cellHeight, cellWidth - gap, cellHeight - gap);
                        if (PixelType == PixelShape.circular)
                        {
                            g.FillEllipse(brush, rect);
                        }
                        else
                        {
                            g.FillRectangle(brush, rect);
                        }
                    }
                }

                if (beaconState == BeaconDrawState.Pass1)
                {
                    brush.Color = BeaconRGBColor;
                    g.FillEllipse(brush, 0, 0, cellHeight, cellHeight);
                    g.FillEllipse(brush, bitmap.Width - cellHeight, 0, cellHeight, cellHeight);
                }
            }

            return new PageImage { Image = bitmap, PageOnTime = PageOnTime, PageOffTime = PageOffTime };
        }
    }
}
