/*
 * Base class for MULTI parse listeners: every callback is an empty virtual method, so a subclass
 * overrides only the events it needs, while ParseCompleted forwards to the abstract
 * DoParseCompleted that every subclass has to implement.
 */
using DMSComms.Graphics;
using DMSComms.MULTI;

namespace Lantedor.ITS.DMS.Common.Multi.Util
{
    public abstract class AbstractParseListener : MultiParseListener
    {
        public virtual void ParseStarted(string multi) { }

        /// <summary>
        /// A subclass that overrides ParseCompleted without calling the base version stops
        /// DoParseCompleted from running.
        /// </summary>
        public virtual void ParseCompleted() { DoParseCompleted(); }
        
        public virtual void Text(string text) { }

        public virtual void HiddenChar(char ch) { }

        public virtual void PageTimingTag(int pageOnTime, int pageOffTime, string tag) { }

        public virtual void NewLine(int pixelSkip, string tag) { }

        public virtual void NewPage(string tag) { }

        public virtual void PageJustification(MultiPageJustification justify, string tag) { }

        public virtual void LineJustification(MultiJustification justify, string tag) { }

        public virtual void ForegroundColor(DMSColor color, string tag) { }

        public virtual void PageBackgroundColor(DMSColor color, string tag) { }

        public virtual void Graphic(int graphicNumber, string tag, int row = 1, int col = 1) { }

        public virtual void UnknownTag(string tag) { }

        public virtual void Font(int index, string tag) { }

        public abstract void DoParseCompleted();
    }
}
