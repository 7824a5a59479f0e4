namespace DMSComms.Michat
{
    /// <summary>
    /// What a Michat message frame carries between the drop address and the closing CR: one
    /// control code character, then the text of the sign's single line.
    /// </summary>
    public class MichatMsg
    {
        /// <summary>
        /// Control code that has the sign show the text that follows it; an empty text blanks the sign.
        /// </summary>
        public const char TextControlCode = 'M';

        public char ControlCode { get; set; } = TextControlCode;

        /// <summary>
        /// Null is sent as an empty text.
        /// </summary>
        public string MsgText { get; set; }
    }
}
