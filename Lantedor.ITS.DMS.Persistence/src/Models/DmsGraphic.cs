namespace Lantedor.ITS.DMS.Persistence.Models
{
    using System;
    /// <summary>
    /// Graphic definition.
    /// </summary>
    public class DmsGraphic : DbModel
    {
        /// <summary>
        /// ItsEntityGuid of the DMS.
        /// </summary>
        public Guid DmsEntityGuid { get; set; }

        /// <summary>
        /// Graphic index.
        /// </summary>
        public int GraphicIndex { get; set; }

        /// <summary>
        /// Graphic definition in json format.
        /// </summary>
        public string DmsGraphicsJson { get; set; }
    }
}
