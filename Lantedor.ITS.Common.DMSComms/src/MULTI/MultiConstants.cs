/*
 * Holds the MULTI tag names the parser matches, written in lower case and without brackets.
 * TAG_START_TAG is the opening bracket that begins any tag.
 */
namespace DMSComms.MULTI
{
    public class MultiConstants
    {
        public MultiConstants() { }

        // Multi Tags
        public static readonly string TAG_NEW_LINE = "nl";
        public static readonly string TAG_NEW_PAGE = "np";
        public static readonly string TAG_PAGE_TIME_ON = "pt";
        public static readonly string TAG_PAGE_TIME_OFF = "o";
        public static readonly string TAG_START_TAG = "[";
        public static readonly string TAG_LINE_JUSTIFY = "jl";
        public static readonly string TAG_PAGE_JUSTIFY = "jp";
        public static readonly string TAG_HIDDEN_CHAR = "hc";
        public static readonly string TAG_SPACING = "sc";
        public static readonly string TAG_COLOR_FOREGROUND = "cf";
        public static readonly string TAG_PAGE_COLOR_BACKGROUND = "pb";

        /// <summary>
        /// The color-background tag is separate from TAG_PAGE_COLOR_BACKGROUND ("pb"), which the
        /// image listener handles through PageBackgroundColor.
        /// </summary>
        public static readonly string TAG_COLOR_BACKGROUND = "cb";
        public static readonly string TAG_GRAPHIC = "g";
        public static readonly string TAG_FONT = "fo";
    }
}
