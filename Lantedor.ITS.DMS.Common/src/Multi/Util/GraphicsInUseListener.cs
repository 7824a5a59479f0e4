/*
 * Collects the graphic numbers seen while a MULTI message is parsed, so callers can ask afterwards
 * whether a given graphic is referenced. The set is cleared when each parse starts, so answers
 * reflect only the latest message, and a graphic used twice is stored once.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Multi.Util
{
    public class GraphicsInUseListener : AbstractParseListener
    {
        private readonly HashSet<int> _graphicsList = new HashSet<int>();

        public override void ParseStarted(string multi)
        {
            _graphicsList.Clear();
        }

        public override void DoParseCompleted()
        {
        }

        public override void Graphic(int graphicNumber, string tag, int row = 1, int col = 1)
        {
            // Row and column are ignored; only the graphic number is recorded.
            _graphicsList.Add(graphicNumber);
        }

        /// <summary>
        /// This method returns true if a graphic is in use
        /// </summary>
        /// <param name="graphicNum"></param>
        /// <returns></returns>
        public bool IsGraphicUsed(int graphicNum)
        {
            return _graphicsList.Contains(graphicNum);
        }
    }
}
