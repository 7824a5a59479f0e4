/*
 * Describes one graphic placed on a sign page by page number, position, graphic number and name,
 * and orders such graphics by name, then Y, then X.
 */
using DMSComms.Graphics;
using System;
using GIFColor = System.Drawing.Color;
using Point = System.Windows.Point;

namespace Lantedor.ITS.DMS.Client.Graphic
{
    public class PageGraphic : IComparable<PageGraphic>
    {
        #region Fields

        private string _name;

        #endregion

        #region Properties

        public int PageNumber { get; set; }

        public int XCoord { get; set; }
        public int YCoord { get; set; }
        public int GraphicNumber { get; set; }
        public Guid Guid { get; set; } = Guid.NewGuid();

        public string GraphicName
        {
            // Only an empty string triggers the fallback, e.g. "Graphic number 3"; a name that was
            // never set stays null.
            get => _name == string.Empty ? $"Graphic number {GraphicNumber}" : _name;
            set => _name = value;
        }

        #endregion

        #region Implementation of IComparable<in PageGraphic>

        public int CompareTo(PageGraphic other)
        {
            var result = string.Compare(GraphicName, other?.GraphicName, StringComparison.InvariantCultureIgnoreCase);
            if (result == 0)
            {
                // Names equal apart from case are ordered by vertical and then horizontal
                // position, so a graphic at Y 10 sorts before one at Y 20.
                result = YCoord.CompareTo(other?.YCoord);
            }
            if (result == 0)
            {
                result = XCoord.CompareTo(other?.XCoord);
            }
            return result;
        }
        #endregion
    }
}
