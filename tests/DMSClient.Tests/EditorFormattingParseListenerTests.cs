/*
 * Runs MULTI strings through a MultiParser with an EditorFormattingParseListener attached, then
 * checks how the listener splits the message into pages of lines and what it records of
 * justification, page timing, fonts and graphics.
 */
using System.Linq;
using DMSComms.MULTI;
using Lantedor.ITS.DMS.Client.Listener;
using Xunit;

namespace DMSClient.Tests
{
    public class EditorFormattingParseListenerTests
    {
        private static EditorFormattingParseListener Parse(string multi)
        {
            var listener = new EditorFormattingParseListener(1, 30, 0);
            var parser = new MultiParser();
            parser.Listeners.Add(listener);
            parser.Parse(multi);
            return listener;
        }

        [Fact]
        public void A_message_is_split_into_pages_of_lines_with_its_timing_fonts_and_graphics()
        {
            // [pt25o5] gives an on time of 25 and an off time of 5, and [jl3] centres. Page 0's
            // line has no [fo] tag yet reports font 1, while [fo2] sets page 1's font. The
            // graphic's PageNumber 1 is the same index as Pages[1], the page it follows.
            var listener = Parse("[pt25o5][jl3]HELLO[nl]WORLD[np][fo2]SECOND[g3,4,2]");

            Assert.Equal(2, listener.Pages.Count);
            Assert.Equal(new[] { "HELLO", "WORLD" }, listener.Pages[0].Select(l => l.Text));
            Assert.Equal(new[] { "SECOND" }, listener.Pages[1].Select(l => l.Text));
            Assert.Equal(1, listener.Pages[0][0].FontIndex);
            Assert.Equal(2, listener.Pages[1][0].FontIndex);
            Assert.Equal(MultiJustification.Center, listener.Justification);
            Assert.Equal(25, listener.PageOnTime);
            Assert.Equal(5, listener.PageOffTime);
            var graphic = Assert.Single(listener.Graphics);
            Assert.Equal(3, graphic.GraphicNumber);
            Assert.Equal(1, graphic.PageNumber);
        }

        [Fact]
        public void A_later_justification_and_an_unknown_tag_stay_in_the_line_text()
        {
            // Only the first justification tag sets Justification. The later [jl4] stays in the
            // line upper-cased as [JL4], while the unknown tag keeps its own case.
            var listener = Parse("[jl2]LEFT[nl][jl4]RIGHT [xyz1]");

            Assert.Equal(MultiJustification.Left, listener.Justification);
            Assert.Equal(new[] { "LEFT", "[JL4]RIGHT [xyz1]" }, listener.Pages.Single().Select(l => l.Text));
        }

        [Fact]
        public void Parsing_again_starts_from_the_first_page()
        {
            var listener = new EditorFormattingParseListener(1, 30, 0);
            var parser = new MultiParser();
            parser.Listeners.Add(listener);
            parser.Parse("ONE[np]TWO");
            // The second parse replaces the two pages of the first, rather than adding to them.
            parser.Parse("THREE");

            Assert.Equal(new[] { "THREE" }, listener.Pages.Single().Select(l => l.Text));
        }
    }
}
