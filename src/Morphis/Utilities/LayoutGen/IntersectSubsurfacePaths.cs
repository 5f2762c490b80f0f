using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Elements.Geometry;
using RalveZo.Common.Extensions;
using RalveZo.Common.Math;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Utilities;

namespace RalveZo.Morphis.Utilities.LayoutGen
{
	/// <summary>
	/// Splits a space's perimeter lines and user-drawn circulation path ends where they cross, then
	/// assembles the pieces into closed loops.
	/// </summary>
	public class IntersectSubsurfacePaths
	{
		private SpaceSurface spaceSurface;

		public IntersectSubsurfacePaths(SpaceSurface spaceSurface)
		{
			this.spaceSurface = spaceSurface;
		}

		/// <summary>
		/// Any exception while splitting or looping is caught and yields an empty list, so callers
		/// see no loops rather than an error.
		/// </summary>
		public List<List<Line>> IntersectPathsAndCreateSubSurfaceLoops()
		{
			var allPerimeterLines = new List<Line>();
			foreach (var perimeterPath in spaceSurface.PerimeterPaths)
			{
				// Only the last layer's RawLayerLine1 of each perimeter path segment is used as
				// the loop edge.
				var lines = perimeterPath.Select(p => p.PathLayers.Last()).Select(pl => pl.RawLayerLine1).ToList();
				var orderedLoop = lines.ConnectEndpointsOfOrderedLinesInList();

				allPerimeterLines.AddRange(orderedLoop);
			}

			// Each user path is reduced to a pair: the first layer's CleanLayerLine0 and the last
			// layer's CleanLayerLine1; the two edges bound the path's width.
			var orderedPathsOfRawLines = spaceSurface.UserDrawnPaths.Select(x => (x.PathLayers.First().CleanLayerLine0, x.PathLayers.Last().CleanLayerLine1)).ToList();

			try
			{
				var allLines = new List<Line>();

				var circulationLineEnds = new List<Line>(spaceSurface.UserDrawnPaths.Select(p => p.PathLayers.First().CleanLayerLine0));
				circulationLineEnds.AddRange(spaceSurface.UserDrawnPaths.Select(p => p.PathLayers.Last().CleanLayerLine1));

				foreach (var circulationLineEnd in circulationLineEnds)
				{
					// Parameters come back sorted, so pairing them as (0,1), (2,3) keeps the parts
					// of the end line lying between perimeter crossings.
					var parameterToSplitPerimeterLines = IntersectWithPerimeterPathLines(circulationLineEnd, allPerimeterLines);
					var lineSplitter = new SplitLine(circulationLineEnd);
					var circSegments = lineSplitter.SplitWithGapsEveryOtherParameter(parameterToSplitPerimeterLines);
					foreach (var segment in circSegments)
					{
						// Each kept piece is split again where it crosses any path edge, so loops
						// close at every circulation crossing.
						allLines.AddRange(IntersectAndSplitLineWithCirculationPaths(segment, orderedPathsOfRawLines));
					}
				}

				//iterate through perimeter lines, interesct them with all other drawn circlation paths. Split the perimeter lines each time, then reassemble list
				foreach (var perimeterLine in allPerimeterLines)
				{
					var segments = IntersectAndSplitLineWithCirculationPaths(perimeterLine, orderedPathsOfRawLines);
					allLines.AddRange(segments);
				}

				// Loops are built only from endpoint matches, so a split missed above leaves a
				// loop open or absent.
				var loops = allLines.MakeLoopsFromDisconnectedLines();
				var lineList = loops.Select(l => l.ToList()).ToList();
				return lineList;
			}
			catch (Exception e)
			{
				Debug.WriteLine("Failed making loops: " + e.Message);
			}

			return new List<List<Line>>();
		}

		/// <summary>
		/// Intersects the provided circulation path line, with lines that make up the containing loop. This will define the points to spit the circ line
		/// </summary>
		/// <param name="circulationLine"></param>
		/// <param name="perimeterLines"></param>
		private static IList<double> IntersectWithPerimeterPathLines(Line circulationLine, IList<Line> perimeterLines)
		{
		
			var parametersAtIntersections = new List<double>();

			foreach (var layerLine in perimeterLines)
			{
				var success = IntersectLines(circulationLine, layerLine, out var parameter);
				if (success)
				{
					// Inserting at the ordered index keeps the list sorted, which the
					// every-other-parameter pairing relies on.
					var insertionIndex = parametersAtIntersections.FindOrderedInsertionIndexOf(parameter);
					parametersAtIntersections.Insert(insertionIndex, parameter);
				}
			}

			return parametersAtIntersections;
		}

		/// <summary>
		/// Intersects each point that defines a circulation path, creates start,end, point pairs for each circulation path, then splits the provided line with these points
		/// </summary>
		/// <param name="lineToSplit"></param>
		/// <param name="userDrawnCirculationPathLinePairs"></param>
		private IList<Line> IntersectAndSplitLineWithCirculationPaths(Line lineToSplit, IList<(Line start, Line end)> userDrawnCirculationPathLinePairs)
		{
			//get t values to split parent line at. add line start and end parameter values. These will be ordered, and treated as pairs, all other values between will need to be filtered to not split when line is in fact a circulation path line on this lineToSplit line
			var parametersToSplitLine = new List<double>() { 0.0, 1.0 };
			var intersectingCirculationPathRanges = new List<Range>();

			foreach (var allCirculationPathPointPair in userDrawnCirculationPathLinePairs)
			{
				var wasIntersected = IntersectLines(lineToSplit, allCirculationPathPointPair.start, out var startIntersectionParameter);
				if (wasIntersected)
				{
					var insertionIndex = parametersToSplitLine.FindOrderedInsertionIndexOf(startIntersectionParameter);
					parametersToSplitLine.Insert(insertionIndex, startIntersectionParameter);
				}

				var endWasIntersected = IntersectLines(lineToSplit, allCirculationPathPointPair.end, out var endIntersectionParameter);
				if (endWasIntersected)
				{
					var insertionIndex = parametersToSplitLine.FindOrderedInsertionIndexOf(endIntersectionParameter);
					parametersToSplitLine.Insert(insertionIndex, endIntersectionParameter);
				}

				if (wasIntersected || endWasIntersected)
				{
					double lowerParameter;
					double upperParameter;

					// If only one edge crossed, the other out parameter still holds the value
					// computed from whatever Intersects returned, so the range uses it as is.
					if (startIntersectionParameter < endIntersectionParameter)
					{
						upperParameter = endIntersectionParameter;
						lowerParameter = startIntersectionParameter;
					}
					else
					{
						upperParameter = startIntersectionParameter;
						lowerParameter = endIntersectionParameter;
					}
					intersectingCirculationPathRanges.Add(new Range(lowerParameter, upperParameter));
				}

			}

			var lineSplitter = new SplitLine(lineToSplit);
			return lineSplitter.SplitWithGapsAtCirculationRanges(parametersToSplitLine, intersectingCirculationPathRanges);
		}

		/// <summary>
		/// The parameter is measured along pathLine, not otherPathLine; it is set even when the
		/// method returns false.
		/// </summary>
		private static bool IntersectLines(Line pathLine, Line otherPathLine, out double otherPathIntersectionParameter)
		{
			var parametersWasSet = pathLine.Intersects(otherPathLine, out var intersectionPoint, true, false);
			otherPathIntersectionParameter = pathLine.GetParameterAt(intersectionPoint);

			if (!parametersWasSet)
				return false;
			// Both lines must contain the point, so crossings of their infinite extensions are
			// rejected.
			if (!pathLine.PointOnLine(intersectionPoint, false) || !otherPathLine.PointOnLine(intersectionPoint, false))
				return false;
			// Keeps only parameters within the segment, 0 to 1 inclusive.
			if (otherPathIntersectionParameter < 0.0 || otherPathIntersectionParameter > 1.0)
				return false;

			return true;
		}
	}
}
