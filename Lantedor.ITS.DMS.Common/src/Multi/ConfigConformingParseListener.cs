#region Using directives

using Lantedor.ITS.DMS.Common.Dms;
using DMSComms;
using DMSComms.Graphics;
using DMSComms.MULTI;
using System;

#endregion

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// <para>Class that maintains the original multi from a multi string, but removes coding that is incompatible with configuration</para>
    /// </summary>
    public class ConfigConformingParseListener : MultiParseListener
    {
        #region Fields

        /// <summary>
        /// The sign configuration decides which tags survive; it is required and never null.
        /// </summary>
        private readonly DMSConfiguration _config;
        private string _multi = "";

        #endregion
        #region Constructor

        /// <summary>
        /// <para>Constructor for this class that maintains the original multi from a multi string, but removes coding that is incompatible with configuration</para>
        /// </summary>
        /// <param name="config">DMS Configuration.</param>
        public ConfigConformingParseListener(DMSConfiguration config ) 
        {
            _config = config ?? throw new ArgumentNullException("config");
        }

        #endregion
        #region Property
        /// <summary>
        /// <para>The assembled multi corresponding to the original multi string less the multi that was specified to be removed</para>
        /// </summary>
        public string Multi
        {
            get { return _multi; }
        }
        #endregion
        #region Methods

        /// <summary>
        /// Color tags are kept only for the two color schemes; on any other board they are dropped
        /// and the text stays.
        /// </summary>
        public void ForegroundColor(DMSColor color, string tag)
        {
            // Take out multi for boards that don't support color
            if (_config.ColorScheme == DmsGraphicType.color24bit || _config.ColorScheme == DmsGraphicType.colorClassic)
                _multi += tag;
        }

        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1)
        {
            if (_config.SignType == SignType.FullMatrix)
                _multi += tag;
        }

        /// <summary>
        /// The character is written back as a hidden-char tag with its code in hex, so 'A' becomes
        /// the tag prefix followed by 41.
        /// </summary>
        public void HiddenChar(char ch)
        {
            int iHexOutput = Convert.ToInt32(ch);
            _multi += "[" + MultiConstants.TAG_HIDDEN_CHAR + string.Format("{0:X}", iHexOutput) + "]";
        }

        public void LineJustification(MultiJustification justify, string tag)
        {
            if (_config.SignType == SignType.FullMatrix || _config.SignType == SignType.LineMatrix)
                _multi += tag;
        }

        /// <summary>
        /// Only graphic matrix signs keep the original tag and its pixel skip. Every other sign
        /// type gets a plain new-line tag, so a pixel skip value never reaches those boards.
        /// </summary>
        public void NewLine(int pixelSkip, string tag)
        {
            // Note: the old ste ignored a laser message's new line "n" tag, concatenating lines separated by newline tag, without any space in between


            if (_config.SignType == SignType.FullMatrix)
            {
                // use original new line multi value ignoring its pixel value
                _multi += tag;  
                return;
            }
            // Otherwise, it specified a newline that seem to work for all the other boards
            _multi += MultiConstants.TAG_START_TAG + MultiConstants.TAG_NEW_LINE + "]";
        }

        public void NewPage(string tag)
        {
            _multi += tag;
        }

        public void PageBackgroundColor(DMSColor color, string tag)
        {
            // Take out multi for boards that don't support color
            if (_config.ColorScheme == DmsGraphicType.color24bit || _config.ColorScheme == DmsGraphicType.colorClassic)
                _multi += tag;
        }

        public void PageJustification(MultiPageJustification justify, string tag)
        {
            if (_config.SignType == SignType.FullMatrix)
                _multi += tag;
        }

        public void PageTimingTag(int pageOnTime, int pageOffTime, string tag)
        {
            _multi += tag;
        }

        #region Not implemented

        /// <summary>
        /// <para>Method is not part of this class business.</para>
        /// </summary>
        public void ParseCompleted()
        {
            // This method is not implemented

        }

        /// <summary>
        /// <para>Method perfomrs a clean up of assembled multi.</para>
        /// </summary>
        public void ParseStarted(string multi)
        {
            // Clearing here lets one listener be reused across parses without output from an
            // earlier message leaking in.
            _multi = "";
        }
            
        /// <summary>
        /// <para>Method appends text without to assembled multi </para>
        /// </summary>
        /// <param name="text"></param>
        public void Text(string text)
        {
            _multi += text;
        }

        #endregion

        /// <summary>
        /// Blank tags are dropped. When font character spacing is on, tags that match the SC tag
        /// pattern are removed and all other unknown tags are kept.
        /// </summary>
        public void UnknownTag(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
                return;

            // When configured to use default fonts deal with SC 4.8 instead of SC 5.
            if (_config.UseFontCharSpacing)
            {
                if (!Util.MultiTagConstants.ScTagRegex.IsMatch(tag))
                    _multi += tag;
            }
            else
            {
                _multi += tag;
            }
        }

        public void Font(int index, string tag)
        {
            // If we don't support fonts, we shouldn't add anything to the final multi   
            if (_config.SupportsFont)
                _multi += tag;
        }

        #endregion
    }
}
