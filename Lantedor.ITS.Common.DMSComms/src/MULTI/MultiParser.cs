/*
 * Parses a MULTI message string into a sequence of callbacks on each listener in Listeners, and
 * holds default display settings in MultiParams. Parse first cuts the message into pages, ending a
 * page after each new-page tag. It then walks each page once per phase, so on that page background
 * colour tags reach listeners before graphics, and graphics before text, line, font and other
 * tags, wherever they are written. Each Handle method reads the numbers out of one tag and passes
 * the decoded values, plus the tag text in brackets, to every listener. ParseStarted and
 * ParseCompleted bracket the whole sequence, and every listener call has its own try/catch.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DMSComms.Graphics;


namespace DMSComms.MULTI
{
    /// <summary>
    /// Holds display settings with these defaults: one pixel between lines and between characters,
    /// centred justification, page on-time 25 and off-time 0, and a yellow foreground. The
    /// background field has no initialiser, so it starts at its type's default value.
    /// </summary>
    public class MultiParams
    {
        private int _PageOffTime = 0;
        private DMSColor _BGColor;
        public int InterLineSpacing
        {
            get { return _InterlineSpacing; }
            set { _InterlineSpacing = value; }
        }
        private int _InterlineSpacing = 1;

        public int InterCharSpacing
        {
            get { return _InterCharSpacing; }
            set { _InterCharSpacing = value; }
        }
        private int _InterCharSpacing = 1;

        public MultiJustification Justification
        {
            get { return _Justification; }
            set { _Justification = value; }
        }
        private MultiJustification _Justification = MultiJustification.Center;

        public int PageOnTime
        {
            get { return _PageOnTime; }
            set { _PageOnTime = value; }
        }
        private int _PageOnTime = 25;

        public int PageOffTime
        {
            get { return _PageOffTime; }
            set { _PageOffTime = value; }
        }
        public DMSColor FGColor
        {
            get { return _FGColor; }
            set { _FGColor = value; }
        }
        private DMSColor _FGColor = DMSColor.Yellow;

        public DMSColor BGColor
        {
            get { return _BGColor; }
            set { _BGColor = value; }
        }
    }

    /// <summary>
    /// Listeners is read at every callback, so listeners must be in the list before Parse starts.
    /// Setting the list to null makes Parse throw at its first foreach.
    /// </summary>
    public class MultiParser
    {

        public List<MultiParseListener> Listeners
        {
            get { return _Listeners; }
            set { _Listeners = value; }
        }
        private List<MultiParseListener> _Listeners = new List<MultiParseListener>();

        public MultiParser()
        { }

        /// <summary>
        /// Parse steps this enum with ++ from Background up to Text, so the values must stay
        /// consecutive and in this order.
        /// </summary>
        enum ParsePhase
        {
            Background = 1,
            Rects,
            Graphics,
            Text

        };

        public void Parse(string Multi)
        {
            // A listener that throws is skipped silently, so it stops neither the parse nor the
            // listeners after it; every notification loop below follows this rule.
            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.ParseStarted(Multi);
                }
                catch (Exception)
                { }
            }

            // The capture group makes Regex.Split keep each bracket as its own element; for
            // example, "[a]B" splits into "", "[", "a", "]", "B".
            string Splitter = @"(\[|\])";
            string[] Ls = Regex.Split(Multi, Splitter);
            List<string> Lines = new List<string>();
            string Line = "";
            for (int i = 0; i < Ls.Length; i++)
            {
                var seg = Ls[i];
                // A new-page tag ends the current page. Its "]" is appended here and the page is
                // closed, so the real closing bracket arrives next while Line is empty and is
                // dropped by the branch below.
                if (Ls[i].ToLowerInvariant().StartsWith(MultiConstants.TAG_NEW_PAGE))
                {
                    Line += seg + "]";
                    Lines.Add(Line);
                    Line = "";
                }
                else if (seg == "]")
                {
                    // An empty Line here means a page was just closed or nothing has been gathered
                    // yet, and the bracket is discarded.
                    if (!String.IsNullOrEmpty(Line))
                    {
                        Line += seg;
                    }
                }
                else
                {
                    Line += seg;
                }
            }
            // Text after the last new-page tag forms the final page. A message that ends with a
            // new-page tag adds no empty page, and an empty message gives no pages at all.
            if (!String.IsNullOrEmpty(Line))
            {
                Lines.Add(Line);
            }


            foreach (var L in Lines)
            {
                // InTag is set up once per page, and each phase pass walks the same segments again
                // from the start.
                bool InTag = false;

                Ls = Regex.Split(L, Splitter);
                // A tag acts only in its own phase. For example, a background tag written after
                // some text on a page is still reported before that text.
                for (ParsePhase p = ParsePhase.Background; p <= ParsePhase.Text; p++)
                {
                    for (int i = 0; i < Ls.Length; i++)
                    {
                        string s = Ls[i];
                        if (s == "[")
                        {
                            InTag = true;
                        }
                        else if (s == "]")
                        {
                            InTag = false;
                        }
                        else if (InTag)
                        {
                            // Matching uses this lowered copy, but handlers get the original s.
                            // Prefixes are tested in this order and the first match wins, so a tag
                            // whose text also begins with a later prefix must be tested before it.
                            string sl = s.ToLowerInvariant();
                            if (sl.StartsWith(MultiConstants.TAG_NEW_LINE))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleNewLine(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_HIDDEN_CHAR))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleHiddenChar(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_NEW_PAGE))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleNewPage(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_LINE_JUSTIFY))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleLineJustification(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_PAGE_JUSTIFY))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandlePageJustification(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_COLOR_FOREGROUND))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleTagColorForeground(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_FONT))
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleFont(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_PAGE_COLOR_BACKGROUND))
                            {
                                // The page-background prefix and the plain background prefix both
                                // go to the same handler.
                                if (p == ParsePhase.Background)
                                {
                                    HandleTagPageColorBackground(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_COLOR_BACKGROUND))
                            {
                                if (p == ParsePhase.Background)
                                {
                                    HandleTagPageColorBackground(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_GRAPHIC))
                            {
                                if (p == ParsePhase.Graphics)
                                {
                                    HandleTagGraphic(s);
                                }
                            }
                            else if (sl.StartsWith(MultiConstants.TAG_PAGE_TIME_ON) || sl.StartsWith(MultiConstants.TAG_PAGE_TIME_OFF))
                            {
                                // Either timing prefix goes to one handler, which looks for both
                                // values in the tag itself.
                                if (p == ParsePhase.Text)
                                {
                                    HandlePageTiming(s);
                                }
                            }
                            else
                            {
                                // A tag that matches no prefix is still passed on during the Text
                                // phase, in order among the text and the other tags.
                                if (p == ParsePhase.Text)
                                {
                                    HandleUnknownTag(s);
                                }
                            }
                        }
                        else
                        {
                            // Regex.Split yields empty strings between adjacent brackets and at
                            // the ends of the input; these are skipped.
                            if (s.Length > 0)
                            {
                                if (p == ParsePhase.Text)
                                {
                                    HandleText(s);
                                }
                            }

                        }
                    }
                }
            }

            // ParseCompleted is sent even when no page was found, for example for an empty
            // message.
            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.ParseCompleted();
                }
                catch (Exception)
                { }
            }
        }

        /// <summary>
        /// Returns Default for any text that int.Parse rejects: null, empty, non-numeric, or
        /// outside the int range. For example, "12" gives 12 and "x" gives Default.
        /// </summary>
        private int ParseInt(string Val, int Default)
        {
            int ret = Default;
            try
            {

                ret = int.Parse(Val);

            }
            catch (Exception)
            {

            }
            return ret;
        }

        private void HandleNewLine(string tag)
        {
            // -1 means no number was given. The text after the first two characters is read as the
            // pixel skip, so a three-character tag ending in 4 gives 4, and a two-character tag or
            // unreadable digits keep -1.
            int l = -1;
            if (tag.Length > 2)
            {
                string line = tag.Substring(2);
                l = ParseInt(line, l);
            }
            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.NewLine(l, "[" + tag + "]");
                }
                catch (Exception)
                { }
            }
        }
        private void HandlePageTiming(string tag)
        {
            int pon = -1;
            int poff = -1;

            // The markers are the first 't' and the first 'o' anywhere in the lowered tag. For
            // example, "xt30o5" has 't' at 1 and 'o' at 4, which give on-time 30 and off-time 5.
            // "xt30" gives on-time 30 and off-time -1, and "xto5" gives on-time -1 and off-time 5.
            string tlc = tag.ToLowerInvariant();

            int indOn = tlc.IndexOf('t');
            int indOff = tlc.IndexOf('o');


            // A 't' at index 0, or no 't', leaves the on-time at -1.
            if (indOn > 0)
            {
                if (indOff > indOn + 1)
                {
                    string sPon = tag.Substring(indOn + 1, indOff - indOn - 1);
                    pon = ParseInt(sPon, pon);
                }
                else if (indOff == -1)
                {
                    string sPon = tag.Substring(indOn + 1);
                    pon = ParseInt(sPon, pon);
                }
            }

            // An 'o' in the last position has no digits after it, so the off-time stays -1.
            if ((indOff >= 0) && (indOff < tag.Length - 1))
            {
                string sPoff = tag.Substring(indOff + 1);
                poff = ParseInt(sPoff, poff);
            }


            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.PageTimingTag(pon, poff, "[" + tag + "]");
                }
                catch (Exception)
                { }
            }
        }


        /// <summary>
        /// New-page tags reach this only in the Text phase, as the last tag of each page except a
        /// final page that has none.
        /// </summary>
        private void HandleNewPage(string Tag)
        {
            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.NewPage("[" + Tag + "]");
                }
                catch (Exception)
                { }
            }
        }
        private void HandleLineJustification(string tag)
        {
            // Without a value the justification is Default. A non-numeric value reaches
            // MultiUtils.GetJustification as -1.
            MultiJustification just = MultiJustification.Default;

            if (tag.Length > 2)
            {

                string sJustif = tag.Substring(2);
                just = MultiUtils.GetJustification(ParseInt(sJustif, -1));
            }

            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.LineJustification(just, "[" + tag + "]");
                }
                catch (Exception)
                { }
            }
        }

        private void HandlePageJustification(string tag)
        {
            // Follows the same rule as line justification, mapped through
            // MultiUtils.GetPageJustification.
            MultiPageJustification just = MultiPageJustification.Default;

            if (tag.Length > 2)
            {
                string sJustif = tag.Substring(2);
                just = MultiUtils.GetPageJustification(ParseInt(sJustif, -1));
            }

            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.PageJustification(just,"[" + tag + "]");
                }
                catch (Exception)
                { }
            }
        }


        private void HandleFont(string tag)
        {
            // -1 marks a font tag with no number or an unreadable one, and listeners receive it
            // unchanged.
            int index = -1;
            if (tag.Length > 2)
            {
                string sIndex = tag.Substring(2);
                index = ParseInt(sIndex, index);
            }

            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.Font(index,"[" + tag + "]");
                }
                catch (Exception)
                { }
            }
        }

        private void HandleTagColorForeground(string tag)
        {
            // Yellow is reported when an RGB value has fewer than three parts. Any exception
            // inside the try, such as Convert.ToByte rejecting a part that is not a decimal number
            // from 0 to 255, drops the tag without notifying any listener.
            DMSColor dmsColor = DMSColor.Yellow;

            try
            {
                // A comma selects the RGB form, read from after the first two characters. For
                // example, "xx255,0,0" gives red 255, green 0, blue 0, and any parts after the
                // third are ignored.
                if (tag.Contains(","))
                {
                    //rgb
                    var colors = tag.Substring(2).Split(',');
                    if (colors.Length >= 3)
                    {
                        byte red = Convert.ToByte(colors[0], 10);
                        byte green = Convert.ToByte(colors[1], 10);
                        byte blue = Convert.ToByte(colors[2], 10);
                        dmsColor = DMSColorUtils.FromRGBColor(red, green, blue);
                    }
                }
                else
                {
                    //simple
                    var c = tag.Substring(2);
                    dmsColor = DMSColorUtils.FromSimpleColor(ParseInt(c, -1), DMSColor.Yellow);
                }
                foreach (MultiParseListener m in this.Listeners)
                {
                    try
                    {
                        m.ForegroundColor(dmsColor,"[" + tag + "]");
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception )
            {

            }
        }
        /// <summary>
        /// A tag with no value or an incomplete RGB reports the default background, black, as
        /// MultiParams has it.
        /// </summary>
        private void HandleTagPageColorBackground(string tag)
        {
            // As with the foreground, any exception inside the try skips the notification
            // entirely.
            DMSColor dmsColor = DMSColor.Black;

            try
            {
                if (tag.Contains(","))
                {
                    //rgb
                    var colors = tag.Substring(2).Split(',');
                    if (colors.Length >= 3)
                    {
                        byte red = Convert.ToByte(colors[0], 10);
                        byte green = Convert.ToByte(colors[1], 10);
                        byte blue = Convert.ToByte(colors[2], 10);
                        dmsColor = DMSColorUtils.FromRGBColor(red, green, blue);
                    }
                }
                else
                {
                    //simple
                    var c = tag.Substring(2);
                    dmsColor = DMSColorUtils.FromSimpleColor(ParseInt(c, -1), DMSColor.Black);
                }
                foreach (MultiParseListener m in this.Listeners)
                {
                    try
                    {
                        m.PageBackgroundColor(dmsColor,"[" + tag + "]");
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception )
            {

            }
        }

        private void HandleTagGraphic(string tag)
        {
            try
            {
                var graphicPosCol = 1;
                var graphicPosRow = 1;
                int gNum = -1;

                
                // Number, column and row are read in that order; missing parts keep row and column
                // at 1. A bad number throws, and the catch drops the whole tag silently.
                if (tag.Contains(","))
                {
                    // Only the first character is removed as the prefix. For example, "x3,10,2"
                    // gives graphic 3, column 10, row 2.
                    string[] tokens = tag.Substring(1).Split(',');
                    if (tokens.Length > 0)
                    {
                        gNum = Convert.ToInt32(tokens[0]);
                    }

                    if (tokens.Length > 1)
                    {
                        graphicPosCol = Convert.ToInt32(tokens[1]);
                    }

                    if (tokens.Length > 2)
                    {
                        graphicPosRow = Convert.ToInt32(tokens[2]);
                    }
                }
                else
                {
                    // Without a comma only the graphic number is read, and the position stays at
                    // column 1, row 1.
                    var c = tag.Substring(1);
                    gNum = ParseInt(c, -1);
                    // -1 covers both unreadable text and an explicit -1. The throw sends either
                    // case to the outer catch, so no listener is told.
                    if (gNum == -1)
                    {
                        throw new DMSCommsException("Invalid graphic number found.");
                    }
                }
                foreach (MultiParseListener m in this.Listeners)
                {
                    try
                    {
                        // Row is passed before column, the reverse of the order they are read from
                        // the tag.
                        m.Graphic(gNum, "[" + tag + "]", graphicPosRow, graphicPosCol);
                    }
                    catch (Exception)
                    { }
                }
            }
            catch (Exception )
            {

            }
        }

        /// <summary>
        /// Listeners get only the tag text in brackets, with no decoded value.
        /// </summary>
        private void HandleUnknownTag(string tag)
        {
            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.UnknownTag("[" + tag + "]");
                }
                catch (Exception)
                {
                }
            }
        }

        private void HandleHiddenChar(string tag)
        {
            try
            {
                // The text after the first two characters is read as hexadecimal; for example,
                // "xx41" gives 65, which is the character 'A'.
                int charValue = Convert.ToInt32(tag.Substring(2), 16);

                // Only values 0 through 254 are reported. Larger values are dropped here, and
                // non-hex text is dropped by the catch below.
                if ((charValue >= 0) && (charValue < 255))
                {
                    char ch = (char)charValue;
                    foreach (MultiParseListener m in this.Listeners)
                    {
                        try
                        {
                            m.HiddenChar(ch);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception )
            {
                //ignore bad chars
            }
        }

        /// <summary>
        /// Text outside brackets is passed on unchanged, with one call for each run between tags.
        /// </summary>
        private void HandleText(string text)
        {
            foreach (MultiParseListener m in this.Listeners)
            {
                try
                {
                    m.Text(text);
                }
                catch (Exception)
                { }
            }
        }
    }
}
