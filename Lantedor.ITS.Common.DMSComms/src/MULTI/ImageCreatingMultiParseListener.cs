/*
 * Draws a MULTI message into pixel pages by handling the parser's callbacks one by one. Text is
 * not drawn on arrival: each run is buffered in _lineText with the color and font index of that
 * moment. The buffer is measured, justified and drawn into _Pixmap only when a new line, new page,
 * line justification or the end of the parse arrives. At each page break and at completion,
 * _Pixmap is copied into the matching GraphicPage of _GraphicMsg, and _CurrPageMulti (the page's
 * rebuilt tag text) is stored with it. ParseStarted must run first, because it creates
 * _GraphicMsg. A layout error sets Failed and throws, after which the text, line, page and timing
 * callbacks return without doing anything.
 */
using DMSComms.Contracts;
using DMSComms.Graphics;
using DMSComms.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
namespace DMSComms.MULTI
{
    public class ImageCreatingMultiParseListener : MultiParseListener
    {
        /// <summary>
        /// Supplies fonts by index through FontHelper.GetFont, both for measuring a line and for
        /// drawing each run.
        /// </summary>
        private IFontProvider _fontProvider;

        private int _HeightPixels;
        private int _WidthPixels;
        // the pixel representation of the message (from top left)
        private int[][] _Pixmap;
        // current X coordinate in pixels
        private int _CurrX;
        // current Y coordinate in pixels
        private int _CurrY;
        // current page number
        private int _CurrPage;
        /// <summary>
        /// Each buffered run stores this index, and line width and new-line height are measured
        /// with it. It starts at -1 and only the Font callback changes it.
        /// </summary>
        private int _currFontIndex = -1;

        // current foreground color
        private int _CurrFGColor = (int)DMSColor.Green;
        // current background color
        private int _CurrBGColor;
        // width between characters in pixels
        private int _InterCharSpacing = 1;
        // height between lines in pixels
        private int _InterLineSpacing;
        // current page justification
        private MultiPageJustification _CurrPageJustification = MultiPageJustification.Top;
        // default line justification
        private MultiJustification _DefaultJustify = MultiJustification.Center;
        // current line justification
        private MultiJustification _CurrentJustify = MultiJustification.Center;
        // multi stats
        private MultiStats _MessageStats;
        // string containing everything except the character tags
        private string _CurrPageMulti = "";
        // full multi string
        private string _Multi = "";
        /// <summary>
        /// Page defaults that are applied again at each new page: foreground color, line spacing
        /// and page times.
        /// </summary>
        private MultiParams _MultiParams;
        /// <summary>
        /// Created by the first ParseStarted and reused by every later parse on the same listener.
        /// </summary>
        private GraphicMsg _GraphicMsg;

        /// <summary>
        /// Text runs of the current line that have not been drawn yet. Running
        /// RenderCurrentLineText empties it.
        /// </summary>
        private readonly List<AttributedText> _lineText = new List<AttributedText>();

        /// <summary>
        /// Set before each layout exception is thrown. Text, NewLine, NewPage, LineJustification
        /// and PageTimingTag ignore calls while it is true. ParseStarted clears it.
        /// </summary>
        public bool Failed { get; set; }
        public bool BeaconsEnabled { get; set; }
        public bool BeaconsSupported { get; set; }


        /// <summary>
        /// Graphics that the Graphic callback searches by Number. The caller fills this list before
        /// parsing.
        /// </summary>
        public List<DMSGraphics> StoredGraphics = new List<DMSGraphics>();

        /// <summary>
        /// Copied into a GraphicPage only when the page is created, so a later change has no effect
        /// on pages that already exist.
        /// </summary>
        public GraphicPage.PixelShape PixelType { get; set; } = GraphicPage.PixelShape.rectangle;

        public System.Drawing.Color BeaconRGBColor { get; set; } = System.Drawing.Color.Yellow;

        private System.Drawing.Color _FrameColor = System.Drawing.Color.FromArgb(0xFF, 0x0C, 0x0C, 0x0C);

        public int GridSizePixels { get; set; } = 2;

        private float _DesiredAspectRatio = 1.6f;

        /// <summary>
        /// Wraps the single font in a DefaultFontProvider, so this font is both the default and the
        /// only entry in the font list.
        /// </summary>
        public ImageCreatingMultiParseListener(int heightPixels, int widthPixels,
            Font font, MultiParams multiParams, bool beaconsSupported = false, bool beaconsEnabled = false,
            float desiredAspectRatio = 1.6f,
            System.Drawing.Color? beaconRGBColor = null, System.Drawing.Color? frameColor = null)
        {
            _fontProvider = new DefaultFontProvider(font, new List<Font>() { font });
            _DesiredAspectRatio = desiredAspectRatio;
            // A negative spacing value is kept as is; at render time it means "use the font's own
            // character spacing".
            var interCharSpacing = multiParams.InterCharSpacing;

            // A null beacon color falls back to yellow, the same value as the property default.
            if (beaconRGBColor == null)
            {
                this.BeaconRGBColor = System.Drawing.Color.Yellow;
            }
            else
            {
                this.BeaconRGBColor = beaconRGBColor.Value;
            }
            if (frameColor != null)
            {
                _FrameColor = frameColor.Value;
            }
            this.BeaconsSupported = beaconsSupported;
            this.BeaconsEnabled = beaconsEnabled;
            _DefaultJustify = multiParams.Justification;
            _CurrentJustify = multiParams.Justification;
            _CurrFGColor = (int)multiParams.FGColor;
            _CurrBGColor = (int)multiParams.BGColor;
            _InterCharSpacing = interCharSpacing;
            _InterLineSpacing = multiParams.InterLineSpacing;
            _HeightPixels = heightPixels;
            _WidthPixels = widthPixels;
            _Pixmap = new int[heightPixels][];
            _MultiParams = multiParams;
            // Loop will allocate and clear pixel rows
            for (var i = 0; i < heightPixels; i++)
            {
                _Pixmap[i] = new int[widthPixels];
            }
            for (var i = 0; i < heightPixels; i++)
            {
                for (var j = 0; j < widthPixels; j++)
                {
                    _Pixmap[i][j] = _CurrBGColor;
                }
            }

        }

        /// <summary>
        /// Same setup as the constructor above, but fonts come from the caller's provider and the
        /// beacon flags have no defaults.
        /// </summary>
        public ImageCreatingMultiParseListener(int heightPixels, int widthPixels,
                    IFontProvider fontProvider, MultiParams multiParams, bool beaconsSupported, bool beaconsEnabled,
                    float desiredAspectRatio = 1.6f,
                    System.Drawing.Color? beaconRGBColor = null, System.Drawing.Color? frameColor = null)
        {
            this._fontProvider = fontProvider;
            _DesiredAspectRatio = desiredAspectRatio;
            var interCharSpacing = multiParams.InterCharSpacing;

            if (beaconRGBColor == null)
            {
                this.BeaconRGBColor = System.Drawing.Color.Yellow;
            }
            else
            {
                this.BeaconRGBColor = beaconRGBColor.Value;
            }
            if (frameColor != null)
            {
                _FrameColor = frameColor.Value;
            }
            this.BeaconsSupported = beaconsSupported;
            this.BeaconsEnabled = beaconsEnabled;
            _DefaultJustify = multiParams.Justification;
            _CurrentJustify = multiParams.Justification;
            _CurrFGColor = (int)multiParams.FGColor;
            _CurrBGColor = (int)multiParams.BGColor;
            _InterCharSpacing = interCharSpacing;
            _InterLineSpacing = multiParams.InterLineSpacing;
            _HeightPixels = heightPixels;
            _WidthPixels = widthPixels;
            _Pixmap = new int[heightPixels][];
            _MultiParams = multiParams;
            // Loop will allocate and clear pixel rows
            for (var i = 0; i < heightPixels; i++)
            {
                _Pixmap[i] = new int[widthPixels];
            }
            for (var i = 0; i < heightPixels; i++)
            {
                for (var j = 0; j < widthPixels; j++)
                {
                    _Pixmap[i][j] = _CurrBGColor;
                }
            }

        }
        /// <summary>
        /// Multi parse process called to parse a msg string
        /// </summary>
        /// <param name="multi"></param>
        public void ParseStarted(string multi)
        {
            // Drops runs left over from a parse that threw, so they are not drawn into the new
            // message.
            _lineText.Clear();

            // reset all indexing status
            _CurrPage = 0;
            _CurrX = 0;
            _CurrY = 0;
            // The first parse creates the message with one page. Later parses reuse the same
            // message and its pages, so pages added for an earlier message stay in the list.
            if (_GraphicMsg == null)
            {
                _GraphicMsg = new GraphicMsg
                {
                    BeaconsEnabled = this.BeaconsEnabled,
                    BeaconsSupported = this.BeaconsSupported,
                    GridSizePixels = this.GridSizePixels
                };
                _GraphicMsg.Pages.Add(new GraphicPage(this._HeightPixels, this._WidthPixels,
                    (DMSColor)this._CurrBGColor)
                {
                    PageOnTime = _MultiParams.PageOnTime,
                    PageOffTime = _MultiParams.PageOffTime,
                    BeaconRGBColor = this.BeaconRGBColor,
                    DesiredAspectRatio = this._DesiredAspectRatio,
                    FrameColor = this._FrameColor,
                    PixelType = this.PixelType,
                    Used = true,
                    BackgroundColor = (DMSColor)_CurrBGColor
                });
            }
            else
            {
                // Only these message-level values are refreshed on reuse. Page settings such as
                // PixelType and FrameColor keep the values they got when each page was created.
                _GraphicMsg.BeaconsEnabled = BeaconsEnabled;
                _GraphicMsg.BeaconsSupported = BeaconsSupported;
                _GraphicMsg.GridSizePixels = GridSizePixels;
                _GraphicMsg.BeaconRGBColor = BeaconRGBColor;
                _GraphicMsg.DesiredAspectRation = _DesiredAspectRatio;
                int i = 0;
                // Every page is cleared to the background, but only the first is marked Used. The
                // rest become Used again only when NewPage reaches them, so readers must check
                // Used rather than the page count.
                foreach (var ptr in _GraphicMsg.Pages)
                {
                    ptr.BackgroundColor = (DMSColor)_CurrBGColor;
                    ptr.ClearPixmap((DMSColor)_CurrBGColor);
                    if (i == 0)
                    {
                        ptr.Used = true;
                    }
                    else
                    {
                        ptr.Used = false;
                    }

                    i++;
                }
            }

            _Multi = multi;
            Failed = false;

            // Create a blank pixmap
            if (_Pixmap == null)
            {
                _Pixmap = new int[_HeightPixels][];
            }
            else
            {
                ClearPixmap();
            }

            // multi page
            _CurrPageMulti = "";

            // reset color
            _CurrFGColor = (int)_MultiParams.FGColor;

            // Calculate multi stats
            _MessageStats = MultiUtils.CalculateMultiStats(multi, _fontProvider, _InterLineSpacing);
        }

        private Font GetCurrentFont()
        {
            return FontHelper.GetFont(_fontProvider, _currFontIndex);
        }

        /// <summary>
        /// Fills every pixel with _CurrBGColor. Calling it after a background change therefore
        /// repaints the whole page in the new color.
        /// </summary>
        private void ClearPixmap()
        {
            // loop since we have a 2D array
            for (var i = 0; i < _HeightPixels; i++)
            {
                for (var j = 0; j < _WidthPixels; j++)
                {
                    _Pixmap[i][j] = _CurrBGColor;
                }
            }
        }

        /// <summary>
        /// Called when multi parsing is completed
        /// </summary>
        public void ParseCompleted()
        {
            // Pending text must be drawn before the copy, otherwise the last line would be missing
            // from the final page.
            RenderCurrentLineText();
            // add the pixmap to the messages pages vector
            var ptr = _GraphicMsg.Pages.ElementAt(_CurrPage);
            ptr.BackgroundColor = (DMSColor)this._CurrBGColor;
            // Copies the whole pixmap to the page origin, replacing the page's previous contents.
            ptr.CopyIn(0, 0, _Pixmap);
            ptr.PageMulti = _CurrPageMulti;
            // clear the pixmap's old data, if any
            ClearPixmap();

            // clear multi page
            _CurrPageMulti = "";

            _CurrentJustify = this._DefaultJustify;
        }

        /// <summary>
        /// Returns the same instance that the next ParseStarted clears and reuses, not a copy.
        /// </summary>
        public GraphicMsg GetGraphicMessage()
        {
            return this._GraphicMsg;
        }

        /// <summary>
        /// Called when normal text is found during multi parsing
        /// </summary>
        /// <param name="text"></param>
        public void Text(string text)
        {
            if (Failed)
            {
                return;
            }
            _CurrPageMulti += text;
            // Color and font are captured now. A later [cf] or [fo] tag therefore changes only the
            // text that follows it, even within the same line.
            _lineText.Add(new AttributedText(text, _CurrFGColor, _currFontIndex ));
        }

        /// <summary>
        /// Joins the buffered runs and measures them as one string. It checks the result fits from
        /// _CurrX, moves _CurrX according to the line justification, then draws each run with its
        /// own color and font.
        /// </summary>
        private void RenderCurrentLineText()
        {
            Font currFont = GetCurrentFont();
            if(_lineText.Count == 0)
            {
                // nothing to render so leave..
                return;
            }
            string totalText = string.Empty;
            foreach (var txt in _lineText)
            {
                totalText += txt.Text;
            }
            
            //Get the effective intercharacter spacing
            int effectiveInterCharacterSpacing = (currFont != null && _InterCharSpacing < 0)
                ? currFont.Info.FontCharSpacing
                : _InterCharSpacing;

            // Get the actual width of the message
            int width = 0;
            // Width is the sum of glyph widths plus one spacing gap between each pair of
            // characters. For example, three 5-pixel glyphs with spacing 1 give 5+1+5+1+5 = 17.
            int index = 0;

            foreach (var letter in totalText.ToCharArray())
            {
                var fontchar = currFont.GetChar(letter);
                width += fontchar.Width;

                if (index < (totalText.Length - 1))
                {
                    width += effectiveInterCharacterSpacing;
                }
                index++;
            }
            // The line must fit between the current cursor and the right edge. For example, a
            // 17-pixel line fits on a 96-pixel sign only while _CurrX is 79 or less.
            if (_CurrX + width > _WidthPixels)
            {
                Failed = true;
                throw new DMSCommsException("Text '" + totalText + "' is too wide to fit on current line.");
            }

            if (this._CurrentJustify == MultiJustification.Right)
            {
                // Right justification ignores the current X. Width 17 on a 96-pixel sign puts the
                // line at X = 79.
                _CurrX = _WidthPixels - width;
            }
            else if (this._CurrentJustify == MultiJustification.Center)
            {
                // Centers within the space left after _CurrX. With _CurrX 0, width 17 and 96
                // pixels, X becomes (96 - 17) / 2 = 39, as integer division drops the half pixel.
                var justifiedX = _CurrX + (_WidthPixels - _CurrX - width) / 2;
                if (justifiedX < _CurrX)
                {
                    Failed = true;
                    throw new DMSCommsException("Unable to center text '" + totalText + "' in remaining space on line.");
                }
                else
                {
                    _CurrX = justifiedX;
                }
            }
           

            // Render all the texts in the buffer.
            foreach (var txt in _lineText)
            {
                RenderText(txt);
            }
            // Clearing the buffer keeps these runs from being drawn again by the next flush.
            _lineText.Clear();
        }

        /// <summary>
        /// Draws one run glyph by glyph, starting at _CurrX and _CurrY. The glyph's top-left corner
        /// is the cursor position.
        /// </summary>
        private void RenderText( AttributedText attributedText)
        {
            Font currFont = DMSComms.Helpers.FontHelper.GetFont(_fontProvider, attributedText.FontIndex);

            var text = attributedText.Text;
            int stringlen = text.Length;
            // save the y and starting x values
            int i = 0;
            foreach (var letter in text.ToCharArray())
            {   
                int origY = _CurrY;
                int origX = _CurrX;
                var fontchar = currFont.GetChar(letter);
                System.Console.WriteLine("Char {0} has bitmap {1}.", letter, fontchar.Bitmap);
                // A character that fails this check draws nothing and does not move the cursor.
                if (FontHelper.IsValidFontCharacter(currFont, fontchar))
                {
                    var bitmapBytes = fontchar.GetBitmapBytes();
                    // Get a reference to the character width
                    int char_width = fontchar.Width;

                    // print texted character onto the pixmap
                    // MSB to LSB
                    int fontHeight = currFont.Info.FontHeight;
                    for (int k = 0; k < fontHeight; ++k)
                    {
                        for (int j = 0; j < char_width; ++j)
                        {
                            
                            // Glyph bits run row by row with no padding at row ends, most
                            // significant bit first. For width 5, row 2 column 0 is bit 10: byte
                            // 1, bit 5 of that byte.
                            int pixel_data_bit = (k * char_width) + j;
                            // blit text to pixmap
                            // get the byte (byte within bitmap)
                            int pixel_data_byte = pixel_data_bit / 8;
                            // get the bit in the byte
                            int bit_index = 8 - (pixel_data_bit % 8) - 1;
                            // Only set bits are written, so cleared bits leave the background or
                            // any earlier graphic visible.
                            if ((bitmapBytes[pixel_data_byte] & (1 << bit_index)) != 0)
                            {
                                this._Pixmap[_CurrY][_CurrX] = attributedText.Color;
                            }
                            // increment x
                            if (_CurrX < _Pixmap[_CurrY].Length)
                            {
                                if (j < char_width - 1)
                                {
                                    _CurrX += 1;
                                }
                            }
                            else
                            {
                                throw new DMSCommsException("Text is too wide to fit on sign.");
                            }
                        }

                        // increment y
                        if (_CurrY < _Pixmap.Length)
                        {
                            if (k < fontHeight - 1)
                            {
                                _CurrY += 1;
                            }
                            // regrab the x for the next unit onto the line...
                            _CurrX = origX;
                        }
                        else
                        {
                            throw new DMSCommsException("Text is too tall to fit on sign.");
                        }
                    }
                    _CurrY = origY;

                    // Between characters, the cursor moves by the glyph width plus the effective
                    // spacing.
                    if (i < stringlen - 1)
                    {
                        var effectiveInterCharSpacing = ((currFont != null) && (_InterCharSpacing < 0))
                                            ? currFont.Info.FontCharSpacing
                                            : _InterCharSpacing;
                        // The check is strict. At _CurrX 86 with glyph width 5 and spacing 1 on 96
                        // pixels, 92 < 96 passes. At _CurrX 90, 96 < 96 fails and throws.
                        if (_CurrX + char_width + effectiveInterCharSpacing < _WidthPixels)
                        {
                            // we need another vert. stripe for the inter character spacing     
                            _CurrX += (char_width + effectiveInterCharSpacing);
                        }
                        else
                        {
                            throw new DMSCommsException("Insufficient width for next character.");
                        }
                    }
                    else if (_CurrX + char_width + 1 < _WidthPixels - 1)    // need one extra for spacing
                    {
                        _CurrX = _CurrX + char_width + 1;
                    }
                    i++;
                }
            } // end for
        }
        /// <summary>
        /// Called when a page timing tag is found during parsing
        /// </summary>
        /// <param name="PageOnTime"></param>
        /// <param name="PageOffTime"></param>
        /// <param name="tag"></param>
        public void PageTimingTag(int PageOnTime, int PageOffTime, string tag)
        {
            if (Failed)
            {
                return;
            }
            // A negative time is left out of the recorded tag, but it is still stored on the page
            // below.
            _CurrPageMulti += "[PT";
            if (PageOnTime >= 0)
            {
                _CurrPageMulti += PageOnTime.ToString();
            }
            if (PageOffTime >= 0)
            {
                _CurrPageMulti += PageOffTime.ToString();
            }

            _CurrPageMulti += "]";
            // The page being parsed (_CurrPage) is used, not the last page in the list; on a
            // reused message these can differ.
            var ptr = _GraphicMsg.Pages.ElementAt(_CurrPage) as GraphicPage;
            ptr.PageOnTime = PageOnTime;
            ptr.PageOffTime = PageOffTime;
        }

        /// <summary>
        /// Called when a hidden character is found during parsing
        /// </summary>
        /// <param name="ch"></param>
        public void HiddenChar(char ch)
        {
            // A hidden character is treated as ordinary text, so it is buffered and drawn like any
            // other character.
            this.Text(String.Format("{0}", ch));
        }


        /// <summary>
        /// Called when a new line tag is found during parsing
        /// </summary>
        /// <param name="PixelSkip"></param>
        /// <param name="tag"></param>
        public void NewLine(int PixelSkip, string tag)
        {
            if (Failed)
            {
                return;
            }
            // The pending line is drawn at the current Y with its justification before the cursor
            // moves down.
            RenderCurrentLineText();
            Font currFont = GetCurrentFont();
            // A negative skip falls back to the configured line spacing, or to the font's
            // FontLineSpacing when that setting is also negative.
            if (PixelSkip < 0)
            {

                PixelSkip = (currFont != null && _InterLineSpacing < 0)
                    ? currFont.Info.FontLineSpacing
                    : _InterLineSpacing;
            }
            // The resolved skip is recorded, not the value the tag carried.
            _CurrPageMulti = _CurrPageMulti + "[nl" + PixelSkip.ToString() + "]";

            // check text fit here
            if (_CurrY + currFont.Info.FontHeight + PixelSkip > _HeightPixels - 1)
            {
                Failed = true;
                throw new DMSCommsException("Newline is too tall for page.");
            } else
            {
                _CurrY += currFont.Info.FontHeight + PixelSkip;
                _CurrX = 0;
                this._CurrentJustify = this._DefaultJustify;  // reset line justification to page default
            }
        }

        /// <summary>
        /// Called when a new page tag is found during parsing
        /// </summary>
        /// <param name="tag"></param>
        public void NewPage(string tag)
        {
            if (Failed)
            {
                return;
            }
            // Finishes the current page as ParseCompleted does, then resets the cursor,
            // foreground, justification and line spacing for the next page.
            RenderCurrentLineText();
            var ptr = _GraphicMsg.Pages.ElementAt(_CurrPage);
            ptr.BackgroundColor = (DMSColor)this._CurrBGColor;
            ptr.CopyIn(0, 0, _Pixmap);
            ptr.PageMulti = _CurrPageMulti;

            // add new page
            _CurrPageMulti = "";
            _CurrPage++;
            // The background color is not reset, so a [pb] setting stays in effect on the
            // following pages.
            _CurrFGColor = (int)this._MultiParams.FGColor;
            ClearPixmap();
            _CurrX = 0;
            _CurrY = 0;
            this._CurrentJustify = this._DefaultJustify;  // reset line justification to page default

            _InterLineSpacing = _MultiParams.InterLineSpacing;

            // Adds a page when the message has no page at this index yet; otherwise the page kept
            // from an earlier parse is marked Used again.
            if (_GraphicMsg.Pages.Count <= _CurrPage)
            {
                _GraphicMsg.Pages.Add(new GraphicPage(_HeightPixels, _WidthPixels,
                        (DMSColor)this._CurrBGColor)
                {
                    PageOnTime = _MultiParams.PageOnTime,
                    PageOffTime = _MultiParams.PageOffTime,
                    BeaconRGBColor = this.BeaconRGBColor,
                    DesiredAspectRatio = this._DesiredAspectRatio,
                    FrameColor = this._FrameColor,
                    PixelType = this.PixelType,
                    Used = true,
                    BackgroundColor = (DMSColor)_CurrBGColor
                });
            }  
            else
            {
                this._GraphicMsg.Pages[_CurrPage].Used = true;
                this._GraphicMsg.Pages[_CurrPage].BackgroundColor = (DMSColor)this._CurrBGColor;
          
            }
        }

        /// <summary>
        /// Called when a line justification tag is found during parsing
        /// </summary>
        /// <param name="Justify"></param>
        /// <param name="tag"></param>
        public void LineJustification(MultiJustification Justify, string tag)
        {
            if (Failed)
            {
                return;
            }
            // Text already buffered is drawn with the old justification before the new one takes
            // effect.
            RenderCurrentLineText();
            _CurrPageMulti = _CurrPageMulti + "[jl" + ((int)Justify).ToString() + "]";
            _CurrentJustify = Justify;
        }

        /// <summary>
        /// Called when a unknown character is found during parsing
        /// </summary>
        /// <param name="Tag"></param>
        public void UnknownTag(string Tag)
        {
            // Recorded in the page's tag text only. This runs even after a failure and draws
            // nothing.
            _CurrPageMulti += Tag;
        }

        /// <summary>
        /// Called when a page justification tag is found during parsing
        /// </summary>
        /// <param name="Justify"></param>
        /// <param name="tag"></param>
        public void PageJustification(MultiPageJustification Justify, string tag)
        {
            Font currFont = GetCurrentFont();

            // Stats are computed over the full message, and the entry for the current page is
            // used.
            MultiStats stats = MultiUtils.CalculateMultiStats(_Multi, _fontProvider, _InterLineSpacing);
            _CurrPageMulti = _CurrPageMulti + "[jp" + ((int)Justify).ToString() + "]";
            _CurrPageJustification = Justify;
            int pageBottom = _HeightPixels;
            int r_currPage = _CurrPage;
            if (_CurrPageJustification == MultiPageJustification.Middle)
            {
                // _CurrY cancels out, so the move is (height - page text height) / 2. With height
                // 27 and text height 17, the cursor moves down 5.
                int lineHeight = pageBottom - _CurrY;
                int textHeight = (stats.VerticalPixelsPerPage[r_currPage] - _CurrY);
                int verticalSpare = lineHeight - textHeight;
                int _saveTopMargin = _InterLineSpacing;
                int pixelMove = verticalSpare / 2;
                _CurrY += pixelMove;
                _InterLineSpacing = _saveTopMargin;
            }
            else if (_CurrPageJustification == MultiPageJustification.Bottom)
            {
                int lineHeight = pageBottom - _CurrY;
                int textHeight = (stats.VerticalPixelsPerPage[r_currPage] - _CurrY);
                // Moves by height minus page text height, but never upward. With 27 and 17, the
                // move is 10.
                int pixelMove = Math.Max(0, lineHeight - textHeight);
                _CurrY += pixelMove;
            }
        }

        public void ForegroundColor(DMSColor color, string tag)
        {
            // Only text received after this call uses the new color, because each run captures its
            // color when Text is called.
            _CurrFGColor = (int)color;
        }

        public void PageBackgroundColor(DMSColor color, string tag)
        {
            // Repaints the whole pixmap at once, erasing anything already drawn on this page. Runs
            // still in the buffer are kept and drawn later.
            _CurrBGColor = (int)color;
            ClearPixmap();
        }

        public void Graphic(int graphicNumber, string tag, int row = 1, int col = 1)
        {
            DMSGraphics graphic = null;
            // The first graphic with a matching Number is used.
            foreach (var gphc in this.StoredGraphics)
            {
                if (gphc.Number == graphicNumber)
                {
                    graphic = gphc;
                    break;
                }
            }
            if (graphic == null)
            {
                // An unknown graphic number ends the parse with this exception; Failed is not set.
                throw new System.ComponentModel.InvalidEnumArgumentException(
                    String.Format("Graphic #{0} could not be found", graphicNumber));
            }

            var c = 0;
            var r = 0;
            for (r = 0; r < graphic.Pixmap.Length; r++)
            {
                // Row and column are 1-based. With row 3 and column 10, graphic pixel (0,0) lands
                // at _Pixmap[2][9].
                var pr = row - 1 + r;
                // Check that row is less then current page rows...
                if (pr < _Pixmap.Length)
                {
                    for (c = 0; c < graphic.Pixmap[r].Length; c++)
                    {
                        var pc = col - 1 + c;
                        // Check that col is less then this page'scurrent rows cols
                        if (pc < _Pixmap[pr].Length)
                        {
                            var pixelValue = graphic.Pixmap[r][c];
                            // With transparency on, pixels equal to TransparentColor leave the
                            // underlying page pixel unchanged.
                            if (graphic.TransparentEnabled)
                            {
                                // skip pixels that match the transparent color
                                if (pixelValue != graphic.TransparentColor)
                                {
                                    _Pixmap[pr][pc] = (int)pixelValue;
                                }
                            }
                            else
                            {
                                _Pixmap[pr][pc] = (int)pixelValue;
                            }
                        }
                    }
                }
            }

        }

        public void Font(int index, string tag)
        {
            // A negative index is ignored and the previous font stays selected.
            if (index >= 0)
            {
                _currFontIndex = index;
            }
        }

    }
}
