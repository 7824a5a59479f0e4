/*
 * Pairs a Guid with a case-insensitive regular expression; DisplayName reads back the expression's
 * pattern through Regex.ToString.
 */
using System;
using System.Text.RegularExpressions;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class Phrase
    {
        public string DisplayName
        {
            get
            {
                return Expression.ToString();
            }
            set { }
        }
        public Guid Guid { get; set; } = Guid.Empty;

        public Regex Expression { get; set; } = new Regex(string.Empty, RegexOptions.IgnoreCase);
    }
}
