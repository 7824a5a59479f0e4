/*
 * Converts between raw MULTI values and the types the rest of the code uses. It maps integers to
 * justification enums and builds simple foreground-colour tags. Most helpers create a new
 * MultiParser with one new listener, call Parse, and then read that listener's result, so every
 * call starts from fresh state. ReplaceHiddenChars does not use the parser: it splits the text on
 * brackets itself and rebuilds the string.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using DMSComms.Contracts;


namespace DMSComms.MULTI
{
    using Graphics;

    public class MultiUtils
    {
        /// <summary>
        /// Scans the enum members and takes the first whose integer equals value. When nothing
        /// matches, for example the -1 that MultiParser passes after a failed parse, Default is
        /// returned.
        /// </summary>
        public static MultiJustification GetJustification(int value)
        {
            MultiJustification ret = MultiJustification.Default;
            foreach (MultiJustification j in Enum.GetValues(typeof(MultiJustification)))
            {
                if ((int)j == value)
                {
                    ret = j;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses the same lookup as GetJustification, applied to page justification, with Default
        /// when nothing matches.
        /// </summary>
        public static MultiPageJustification GetPageJustification(int value)
        {
            MultiPageJustification ret = MultiPageJustification.Default;
            foreach (MultiPageJustification j in Enum.GetValues(typeof(MultiPageJustification)))
            {
                if ((int)j == value)
                {
                    ret = j;
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Uses a new listener on each call, so per-page lists cannot carry over from earlier
        /// messages. The stats come from ParseCompleted, which Parse calls after all pages. A
        /// negative skip tells the listener to use the font's own spacing.
        /// </summary>
        public static MultiStats CalculateMultiStats(string multi, IFontProvider fontProvider, int defaultVerticalPixelSkip, int defaultHorizontalPixelSkip = 1)
        {
            MultiParser Parser = new MultiParser();
            MultiStatsParseListener Listener = new MultiStatsParseListener(fontProvider, defaultVerticalPixelSkip, defaultHorizontalPixelSkip);

            Parser.Listeners.Add(Listener);
            Parser.Parse(multi);
            return Listener.GetMultiStats();
        }

        public static string ReplaceHiddenChars(string multi)
        {
            // The result is built up piece by piece; if anything throws, the outer catch returns
            // what has been built so far.
            string ret = "";
            try
            {
                string Splitter = @"(\[|\])";
                bool InTag = false;

                // Splitting on the captured group keeps each bracket as its own element; for
                // example "x[tag]y" becomes "x", "[", "tag", "]", "y".
                string[] Ls = Regex.Split(multi, Splitter);
                for (int i = 0; i < Ls.Length; i++)
                {
                    string s = Ls[i];
                    if (s == "[")
                    {
                        InTag = true;
                        // Drops a bracket that belongs to a hidden-char tag so only the decoded
                        // character remains; the check is on the lowercased element.
                        if ((Ls.Length > i) && !Ls[i + 1].ToLowerInvariant().StartsWith(MultiConstants.TAG_HIDDEN_CHAR))
                        {
                            ret += s;
                        }
                    }
                    else if (s == "]")
                    {
                        InTag = false;
                        // Same rule for the closing bracket, judged by the element before it.
                        if ((i > 0) && !Ls[i - 1].ToLowerInvariant().StartsWith(MultiConstants.TAG_HIDDEN_CHAR))
                        {
                            ret += s;
                        }
                    }
                    else if (InTag)
                    {
                        string sl = s.ToLowerInvariant();
                        // Requires at least one code character after the two-character tag name. A
                        // bare tag name goes to the else branch and is copied as text, and its
                        // brackets are still dropped by the checks above.
                        if (sl.StartsWith(MultiConstants.TAG_HIDDEN_CHAR) && sl.Length > 2)
                        {
                            // A code that is not valid hex throws here; the catch then leaves the
                            // whole tag out of the output.
                            try
                            {

                                // Codes from 0 to 254 become the character itself; larger codes
                                // keep the tag text but lose their brackets.
                                int charValue = Convert.ToInt32(sl.Substring(2), 16);

                                if ((charValue >= 0) && (charValue < 255))
                                {
                                    // The check above limits this to 0 to 254, so the cast gives
                                    // exactly that code point; for example 0x41 gives 'A'.
                                    char ch = (char)charValue;
                                    ret += ch;
                                }
                                else
                                {
                                    ret += s;
                                }
                            }
                            catch (Exception)
                            {
                                //ignore bad char
                            }
                        }
                        else
                        {
                            ret += s;
                        }
                    }
                    else
                    {
                        ret += s;
                    }
                }
            }
            catch (Exception)
            {
                //return whatever we have.
            }

            return ret;
        }

        public static string MultiToUnicode(string multi)
        {
            // Both encodings are set before Parse runs, and Output is read only after Parse
            // returns. MultiFromUnicode below swaps the two encodings.
            MultiEncodingChangeParseListener vv = new MultiEncodingChangeParseListener();
            vv.SourceEncoding = Encoding.ASCII;
            vv.OutputEncoding = Encoding.Unicode;

            MultiParser p = new MultiParser();
            p.Listeners.Add(vv);
            p.Parse(multi);

            return vv.Output;
        }

        public static string MultiFromUnicode(string multi)
        {

            MultiEncodingChangeParseListener vv = new MultiEncodingChangeParseListener();
            vv.OutputEncoding = Encoding.ASCII;
            vv.SourceEncoding = Encoding.Unicode;

            MultiParser p = new MultiParser();
            p.Listeners.Add(vv);
            p.Parse(multi);

            return vv.Output;
        }

        public static string MultiToPlainText(string multi)
        {
            // PlainText is read once Parse has sent every text event to this single listener.
            var plainText = new MultiPlainTextParseListener();

            var multiParser = new MultiParser();
            multiParser.Listeners.Add(plainText);
            multiParser.Parse(multi);

            return plainText.PlainText;
        }

        public static string CreateSimpleForegroundColorTag(int color)
        {
            // The number is placed into the tag as it is, with no range check; for example 3 gives
            // "[cf3]".
            return $"[cf{color}]";
        }

        public static string CreateSimpleForegroundColorTag(DMSColor dmsColor)
        {
            // Colours with no simple equivalent fall back to 0.
            var legacyColor = DMSColorUtils.ToSimpleColor(dmsColor, 0);
            return $"[cf{legacyColor}]";
        }

        public static GraphicMsg CreateGraphicMsg(DMSMessage msg, MultiParams multiParams)
        {
            return null;
        }
    }
}
