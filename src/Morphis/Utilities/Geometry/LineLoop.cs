/*
 * Keeps an ordered chain of lines that can grow end to end, be tested for closure and be reversed
 * in place. Add appends a line only when it starts at the previous line's end and does not overlap
 * that line. Insert places a line at any index without that check. Start and End come from the
 * first and last lines, so both throw on an empty loop.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Elements.Geometry;

namespace RalveZo.Morphis.Utilities.Geometry
{
    public class LineLoop : Loop<Line>, IEnumerable<Line>
    {
        List<Line> lineLoopList;

        public LineLoop(Line firstLine)
        : this(new List<Line>{ firstLine })
        {
        }

        public LineLoop(IEnumerable<Line> lineLoop)
        {
            lineLoopList = lineLoop.ToList();
        }

        public bool Add(Line line)
        {
            var lastLine = lineLoopList.LastOrDefault();

            if (lastLine == null)
            {
                lineLoopList.Add(line);
                return true;
            }

            if (lastLine.TryGetOverlap(line, out _))
            {
                return false;
            }

            // The tolerance comparison lets a shared vertex with floating-point noise still count
            // as connected.
            if (lastLine.End.IsAlmostEqualTo(line.Start))
            {
                lineLoopList.Add(line);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a copy of the current line loop without copying the line references
        /// </summary>
        public LineLoop Clone()
        {
            return new LineLoop(lineLoopList);
        }

        public bool Insert(int index, Line line)
        {
            lineLoopList.Insert(index, line);
            // List.Insert throws on an index outside 0 to Count rather than returning false.
            return ReferenceEquals(lineLoopList[index], line);
        }

        public bool IsOpen()
        {
            // A loop whose first start and last end coincide within tolerance counts as closed.
            return !this.Start.IsAlmostEqualTo(this.End);
        }

        public Vector3 Start => lineLoopList.First().Start;
        public Vector3 End => lineLoopList.Last().End;

        public void Flip()
        {
            IList<Line> reversedLines = new List<Line>();
            foreach (var line in this)
            {
                reversedLines.Add(line.Reversed());
            }

            // Reversing each line and then the order keeps the chain connected: A→B, B→C becomes
            // C→B, B→A.
            lineLoopList = reversedLines.Reverse().ToList();
        }

        public IEnumerator<Line> GetEnumerator()
        {
            return lineLoopList.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
