using DMSComms.MULTI;

namespace DMSComms.Michat
{
    /// <summary>
    /// Turns MULTI markup into the text a Michat sign shows on its one line: tags are dropped,
    /// hidden characters decoded, and line and page breaks become single spaces.
    /// </summary>
    public static class MultiConverter
    {
        /// <summary>
        /// A null or empty MULTI string gives a message with no text, which blanks the sign.
        /// </summary>
        public static MichatMsg MultiToMichatMsg(string multi)
        {
            return new MichatMsg()
            {
                ControlCode = MichatMsg.TextControlCode,
                MsgText = string.IsNullOrEmpty(multi) ? null : MultiUtils.MultiToPlainText(multi)
            };
        }
    }
}
