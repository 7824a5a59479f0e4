using System;
using System.ComponentModel;
using System.Text;

namespace Lantedor.ITS.DMS.Client.Utils
{
    /// <summary>
    /// Display text for an enum value: its Description when it has one, otherwise its name split
    /// into words, so shortedPixelOrOpenDriver reads "Shorted pixel or open driver".
    /// </summary>
    public static class EnumToString
    {
        public static string Format(Enum value)
        {
            var name = value.ToString();
            var field = value.GetType().GetField(name);
            if (field != null && Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute description)
            {
                return description.Description;
            }

            var text = new StringBuilder();
            foreach (var c in name)
            {
                if (text.Length == 0)
                    text.Append(char.ToUpperInvariant(c));
                else if (char.IsUpper(c))
                    text.Append(' ').Append(char.ToLowerInvariant(c));
                else
                    text.Append(c);
            }
            return text.ToString();
        }
    }
}
