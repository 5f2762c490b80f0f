/*
 * Exercises the SplitLine and LineLoop helpers on flat lines with z = 0. Splitter always splits
 * the 8-unit segment from (0,0) to (8,0), so a parameter t lands at x = 8t and the expected
 * endpoints can be read straight off the parameter lists. The LineLoop tests check end-to-start
 * chaining, when a chain counts as closed, which lines Add refuses while leaving the loop
 * unchanged, and reversal by Flip.
 */
using System.Collections.Generic;
using Elements.Geometry;
using RalveZo.Morphis.Utilities;
using RalveZo.Morphis.Utilities.Geometry;
using RalveZo.Morphis.Utilities.LayoutGen;
using Xunit;

namespace RalveZo.Tests
{
    public class MorphisGeometryTests
    {
        static Line L(double x0, double y0, double x1, double y1) => new Line(new Vector3(x0, y0, 0), new Vector3(x1, y1, 0));
        static SplitLine Splitter() => new SplitLine(L(0, 0, 8, 0));

        [Fact]
        public void SplitLine_pairs_parameters_into_sub_lines()
        {
            // Parameters are taken in pairs: (0.125, 0.25) gives x 1..2 and (0.5, 0.875) gives x
            // 4..7. The spans between pairs, such as 2..4, become gaps.
            var lines = Splitter().SplitWithGapsEveryOtherParameter(new List<double> { 0.125, 0.25, 0.5, 0.875 });
            Assert.Equal(new[] { L(1, 0, 2, 0), L(4, 0, 7, 0) }, lines);
        }

        [Fact]
        public void SplitLine_odd_parameter_count_pairs_last_with_line_end()
        {
            // The first pair (0.25, 0.5) gives x 2..4. The lone 0.75 is paired with the line end
            // 1, giving x 6..8.
            var lines = Splitter().SplitWithGapsEveryOtherParameter(new List<double> { 0.25, 0.5, 0.75 });
            Assert.Equal(new[] { L(2, 0, 4, 0), L(6, 0, 8, 0) }, lines);
        }

        [Fact]
        public void SplitLine_leaves_gap_at_circulation_range()
        {
            // Consecutive parameters give pieces 0..2, 2..4 and 4..8. The piece from 0.25 to 0.5
            // lies on the circulation range and is left out.
            var lines = Splitter().SplitWithGapsAtCirculationRanges(new List<double> { 0, 0.25, 0.5, 1 }, new[] { new Range(0.25, 0.5) });
            Assert.Equal(new[] { L(0, 0, 2, 0), L(4, 0, 8, 0) }, lines);
        }

        [Fact]
        public void SplitLine_skips_repeated_parameter()
        {
            // The repeated 0.5 would make a zero-length piece, which is skipped. That leaves two
            // pieces meeting at x = 4.
            var lines = Splitter().SplitWithGapsAtCirculationRanges(new List<double> { 0, 0.5, 0.5, 1 }, new Range[0]);
            Assert.Equal(new[] { L(0, 0, 4, 0), L(4, 0, 8, 0) }, lines);
        }

        [Fact]
        public void SplitLine_drops_pieces_with_an_end_inside_a_range()
        {
            // The range is 0.125–0.5. The piece 0–0.25 ends inside it and the piece 0.25–0.75
            // starts inside it, so both are dropped. Only 0.75–1, which is x 6..8, remains.
            var lines = Splitter().SplitWithGapsAtCirculationRanges(new List<double> { 0, 0.25, 0.75, 1 }, new[] { new Range(0.125, 0.5) });
            Assert.Equal(new[] { L(6, 0, 8, 0) }, lines);
        }

        [Fact]
        public void LineLoop_adds_lines_end_to_start_until_closed()
        {
            var loop = new LineLoop(L(0, 0, 10, 0));
            Assert.True(loop.Add(L(10, 0, 10, 10)));
            Assert.True(loop.Add(L(10, 10, 0, 0)));
            // The third line ends at the first line's start, which closes the loop.
            Assert.False(loop.IsOpen());
            Assert.Equal(new[] { L(0, 0, 10, 0), L(10, 0, 10, 10), L(10, 10, 0, 0) }, loop);
        }

        [Fact]
        public void LineLoop_chain_not_back_at_start_is_open()
        {
            // The chain ends at (10,10), not back at (0,0), so it stays open.
            Assert.True(new LineLoop(new[] { L(0, 0, 10, 0), L(10, 0, 10, 10) }).IsOpen());
        }

        [Fact]
        public void LineLoop_add_to_empty_loop_takes_any_line()
        {
            // With no last line to meet, the first line is accepted whatever its position.
            var loop = new LineLoop(new Line[0]);
            Assert.True(loop.Add(L(3, 3, 4, 4)));
            Assert.Equal(new[] { L(3, 3, 4, 4) }, loop);
        }

        [Fact]
        public void LineLoop_refuses_line_meeting_only_its_start()
        {
            var loop = new LineLoop(L(0, 0, 10, 0));
            // This line ends at the chain's start rather than beginning at its end. Add returns
            // false and leaves the loop unchanged.
            Assert.False(loop.Add(L(0, -5, 0, 0)));
            Assert.Equal(new[] { L(0, 0, 10, 0) }, loop);
        }

        [Fact]
        public void LineLoop_refuses_line_running_back_over_the_last()
        {
            var loop = new LineLoop(L(0, 0, 10, 0));
            // The line starts at the last line's end but doubles back along it, so Add refuses it.
            Assert.False(loop.Add(L(10, 0, 5, 0)));
            Assert.Equal(new[] { L(0, 0, 10, 0) }, loop);
        }

        [Fact]
        public void LineLoop_flip_runs_the_chain_the_other_way()
        {
            var loop = new LineLoop(new[] { L(0, 0, 10, 0), L(10, 0, 10, 10) });
            // Flip reverses both the order of the lines and the direction of each line.
            loop.Flip();
            Assert.Equal(new[] { L(10, 10, 10, 0), L(10, 0, 0, 0) }, loop);
        }
    }
}
