/*
 * StringWriter whose Encoding reports UTF-8 instead of UTF-16, so XmlSerializer labels its
 * declaration utf-8.
 */
using System.IO;
using System.Text;

namespace Lantedor.ITS.DMS.Server.ExternalControl
{
    public sealed class StringWriter8 : StringWriter
    {
        private readonly Encoding stringWriterEncoding;

        public StringWriter8() : base()
        {
            stringWriterEncoding = Encoding.UTF8;
        }

        public override Encoding Encoding
        {
            get { return stringWriterEncoding; }
        }
    }
}
