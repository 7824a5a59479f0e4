using System.Drawing;
using DMSComms;
using Lantedor.ITS.DMS.Client.Utils;

namespace Lantedor.ITS.DMS.Client.ConfigPages.ViewModel
{
    /// <summary>
    /// One entry of the pixel-test legend: the colour a failed pixel is drawn in and what it
    /// means. Setting Failure names the entry after that failure type.
    /// </summary>
    public class PixelFailureColorPair
    {
        private PixelFailureType m_failure;

        public Color Color { get; set; }

        public string Text { get; set; }

        public PixelFailureType Failure
        {
            get { return m_failure; }
            set
            {
                m_failure = value;
                Text = EnumToString.Format(value);
            }
        }
    }
}
