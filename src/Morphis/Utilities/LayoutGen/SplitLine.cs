using Elements.Geometry;
using RalveZo.Common.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Morphis.Utilities.LayoutGen
{
    /// <summary>
    /// Builds sub-lines of one line from parameters between 0 and 1.
    /// </summary>
    public class SplitLine
    {
        private Line lineToSplit;

        public SplitLine(Line lineToSplit)
        {
            this.lineToSplit = lineToSplit;
        }

        /// <summary>
        /// Use this if you have deconflicted parameter to split line, or you don't expect to gap your line, and always need lines split evenly
        /// </summary>
        /// <param name="parametersToSplitLine"></param>
        public IList<Line> SplitWithGapsEveryOtherParameter(IList<double> parametersToSplitLine)
        {
            var newLines = new List<Line>();

            // An odd count gets 1.0 appended so the last crossing pairs with the line end; this
            // modifies the caller's list.
            if (parametersToSplitLine.Count % 2 == 1)
            {
                parametersToSplitLine.Add(1.0);
            }
            var count = parametersToSplitLine.Count - 1;
            for (var i = 0; i < count; i += 2)
            {
                if (i <= count && i + 1 <= count)
                {
                    var lineTVal1 = parametersToSplitLine.ElementAtOrDefault(i);
                    var lineTVal2 = parametersToSplitLine.ElementAtOrDefault(i + 1);
                    newLines.Add(new Line(lineToSplit.PointAt(lineTVal1), lineToSplit.PointAt(lineTVal2)));
                }
            }

            return newLines;
        }

        /// <summary>
        /// Use this to add evenly dispersed gaps on provided line. This accepts a list of sorted doubles which will split the perimeter line at these values.
        /// The split at these vals will occur, unless the values on that line are also an intersection to another layering module loop line. In that case
        /// it won't be split where those lines intersect along this line.
        /// </summary>
        /// <param name="parametersToSplitPerimeterLine"></param>
        /// <param name="intersectingCirculationPathRanges"></param>
        public IList<Line> SplitWithGapsAtCirculationRanges(IList<double> parametersToSplitPerimeterLine, IList<Range> intersectingCirculationPathRanges)
        {
            var newLines = new List<Line>();

            for (var i = 0; i < parametersToSplitPerimeterLine.Count - 1; i++)
            {
                var parameterOnLine = parametersToSplitPerimeterLine[i];
                var nextParameterOnLine = parametersToSplitPerimeterLine[i + 1];

                if (parameterOnLine.AlmostEquals(nextParameterOnLine))
                    continue;

                if (PointPairIsValidForSplitLine(parameterOnLine, nextParameterOnLine, intersectingCirculationPathRanges))
                {
                    newLines.Add(new Line(this.lineToSplit.PointAt(parameterOnLine), this.lineToSplit.PointAt(nextParameterOnLine)));
                }
            }

            return newLines;
        }

        private static bool PointPairIsValidForSplitLine(double startPtParameter, double endPtParameter,
            IList<Range> intersectingCirculationPathRanges)
        {
            if (intersectingCirculationPathRanges.Any(r => r.Min < startPtParameter && r.Max > startPtParameter))
                return false;
            if (intersectingCirculationPathRanges.Any(r => r.Min < endPtParameter && r.Max > endPtParameter))
                return false;
            if (intersectingCirculationPathRanges.Any(r =>
                (r.Min.AlmostEquals(startPtParameter) && r.Max.AlmostEquals(endPtParameter)) ||
                (r.Min.AlmostEquals(endPtParameter)) && r.Max.AlmostEquals(startPtParameter)))
                return false;
            return true;
        }
    }

}
