/*
 * Holds a case-insensitive regex that matches [sc<digit>] and [/sc] tags, such as "[sc3]" and
 * "[/SC]".
 */
using System.Text.RegularExpressions;

namespace Lantedor.ITS.DMS.Common.Multi.Util
{
    // ReSharper disable InconsistentNaming

    public static class MultiTagConstants
    {
        public static readonly Regex ScTagRegex = new Regex(@"[[](([s][c]\d)|([\/][s][c]))[\]]", RegexOptions.IgnoreCase);
    }
}
