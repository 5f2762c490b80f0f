/*
 * Static helpers for Revit walls. They find a wall's ends and midpoint, pull the first non-empty
 * solid from its geometry and pick faces from it, raise a wall to the floor, roof or level above
 * it, and read or rewrite the order of elements joined at a wall end. They also collect curtain
 * grid elements, following nested panels recursively. GetWallSolid is the shared base for the
 * centroid, the top and bottom faces, the joined-face search and the upward extension. The join
 * helpers treat the element at position 0 of get_ElementsAtJoin as primary, reorder that array and
 * write it back through UpdateWallJoin in a transaction of its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Autodesk.Revit.DB;
using ThirdParty.Revit;
using RalveZo.Revit.Exceptions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Extensions;

namespace RalveZo.Revit.Elements
{
	public static class WallUtil
	{
		#region Enums

		/// <summary>
		/// Chooses which end GetSpecifiedEndPointOfWall returns: Left is the endpoint nearer a
		/// probe point offset from the midpoint along the rotated orientation, and Right is the
		/// other endpoint.
		/// </summary>
		public enum WallEndPoint
		{
			Left  = 0,
			Right = 1,
		}

		/// <summary>
		/// Chooses which kind of curtain grid id GetNestedCurtainWallElements collects; only the
		/// branch matching the chosen value adds ids.
		/// </summary>
		public enum NnestedCurtainWallElementType
		{
			UGridlines = 0,
			VGridlines = 1,
			Mullions   = 2,
		}

		#endregion

		#region Public

		/// <summary>
		/// Curtain walls use GetCurtainWallOrientation instead of Orientation before rotating.
		/// Example: if the rotated direction is (1,0,0) for a wall from (0,0,0) to (10,0,0), the
		/// probe is (6,0,0), the distances are 6 and 4, so (10,0,0) is Left.
		/// </summary>
		public static XYZ GetSpecifiedEndPointOfWall(Wall wall, WallEndPoint wallEndPoint)
		{
			var    wallCenter = wall.Midpoint();
			XYZ    wallOrientation;

			if (wall.IsCurtainWall())
			{
				wallOrientation = GetCurtainWallOrientation(wall);
			}
			else
			{
				wallOrientation = wall.Orientation;
			}

			// The orientation is rotated by -π/2 in plane to get a direction along the wall, and
			// the probe sits one unit from the midpoint in that direction.
			var directionAlongWall = XYZUtil.RotateUnitVector2D(wallOrientation, -(Math.PI / 2));
			var pointToCheck = wallCenter + directionAlongWall;

			var wallLine    = (wall.Location as LocationCurve).Curve;
			var point0      = wallLine.GetEndPoint(0);
			var point1      = wallLine.GetEndPoint(1);

			var distance0   = point0.FindDistance(pointToCheck);
			var distance1   = point1.FindDistance(pointToCheck);

			XYZ pointCloser;
			XYZ pointFarther;
			// When both distances are equal, point1 is treated as the closer, Left end.
			if (distance0 < distance1)
			{
				pointCloser  = point0;
				pointFarther = point1;
			}
			else
			{
				pointCloser  = point1;
				pointFarther = point0;
			}

			if (wallEndPoint == WallEndPoint.Left)
				return pointCloser;

			return pointFarther;
		}

		/// <summary>
		/// Returns null for walls whose location is not a curve, such as walls without a location
		/// line; otherwise it combines the curve's two endpoints through FindMidPoint.
		/// </summary>
		public static XYZ Midpoint(this Wall wall)
		{
			var   wallLocation = wall.Location as LocationCurve;

			if (wallLocation == null)
			{
				return null;
			}

			var wallLine  = wallLocation.Curve;
			var point0    = wallLine.GetEndPoint(0);
			var point1    = wallLine.GetEndPoint(1);
			var midPoint  = point0.FindMidPoint(point1);
			return midPoint;
		}

		/// <summary>
		/// Updates the wall location curve to the specified Curve.
		/// </summary>
		/// <returns><c>true</c>, if wall location curve was updated, <c>false</c> otherwise.</returns>
		/// <param name="w">Wall</param>
		/// <param name="c">Curve</param>
		public static bool UpdateWallLocationCurve(Wall w, Curve c)
		{
			// The pattern test both checks the location type and binds it, so a wall without a
			// curve location returns false and is left unchanged.
			if (c == null || w == null || !(w.Location is LocationCurve ll))
				return false;

			ll.Curve = c;
			return true;
		}

		/// <summary>
		/// Returns the face of a joined wall at the given end that faces the same way as this
		/// wall's reference face and is not coplanar with it; distance holds the gap, and null with
		/// distance 0 means no such face was found.
		/// </summary>
		public static Face GetParallelOutsideFaceOfJoinedWalls(Wall w, int index, out double distance)
		{
			distance = 0;
			IList<Face> listOfFaces = new List<Face>();
			var elementCurve        = w.Location as LocationCurve;
			var wallCurvePt         = elementCurve.Curve.GetEndPoint(index);
			var wallSolid           = GetWallSolid(w);

			if (wallSolid != null)
			{
				// Faces are sorted by how far their center lies from the endpoint at index, and
				// faces whose normal JtUtil.IsVertical reports as vertical are dropped; First
				// throws when every face is dropped.
				var orderedFacesOfWall  = wallSolid.Faces.Cast<Face>().OrderBy(f => f.Evaluate(f.GetFaceCenter()).DistanceTo(wallCurvePt)).Where(f => !JtUtil.IsVertical(f.ComputeNormal(f.GetFaceCenter())));
			    var firstFace           = orderedFacesOfWall.First();
			    var firstFaceCenter     = firstFace.GetFaceCenter();
			    var pointOnFace         = firstFace.Evaluate(firstFaceCenter);
			    var originalWallFaceNormal = firstFace.ComputeNormal(firstFaceCenter);

			    // Only other walls joined at this end are checked, and the list is copied before
			    // the loop.
			    foreach (Wall joinedWall in elementCurve.get_ElementsAtJoin(index).Cast<Element>().Where(e => e is Wall && e.Id != w.Id).ToList().Cast<Wall>())
			    {
				    var joinedWallLocationCurve = (joinedWall.Location as LocationCurve).Curve;
				    // A joined wall running along the reference face normal, within a 0.0001
				    // tolerance, is skipped.
				    var parallel = GeometryExtensions.IsParallel(XYZMath.FindDirection(joinedWallLocationCurve.GetEndPoint(0), joinedWallLocationCurve.GetEndPoint(1)), originalWallFaceNormal, 0.0001);

				    if (!parallel)
				    {
					    var selectedFaceOfJoinedWall = GetWallSolid(joinedWall).Faces.Cast<Face>().FirstOrDefault(f => f.ComputeNormal(f.GetFaceCenter()).IsAlmostEqualTo(originalWallFaceNormal));

					    if (selectedFaceOfJoinedWall != null)
					    {
						    listOfFaces.Add(selectedFaceOfJoinedWall);
						    selectedFaceOfJoinedWall.GetSurface().Project(pointOnFace, out var p, out var d);

						    // A projection distance at or below 0.0001 means the faces lie in one
						    // plane, so the search moves on to the next joined wall.
						    if (d > 0.0001)
						    {
							    distance = d;
							    return selectedFaceOfJoinedWall;
						    }
					    }
				    }
			    }
		    }

			return null;
		}

		/// <summary>
		/// Casts a ray straight up from the wall solid's centroid in view3d and takes the nearest
		/// floor or roof face. If no such face is hit, it falls back to the nearest level and sets
		/// only the top constraint.
		/// </summary>
		public static void ExtendWallToFloorOrRoofAbove(Document currentDoc, View3D view3d, Wall w, bool setTopConstraint)
		{
			var floorFilter      = new ElementClassFilter(typeof(Floor));
			var roofFilter       = new ElementClassFilter(typeof(RoofBase));
			var combinedFilter   = new LogicalOrFilter(floorFilter, roofFilter);
			var centerOfWall     = w.GetWallCentroid();
			var intersector      = new ReferenceIntersector(combinedFilter, FindReferenceTarget.Face, view3d);
			var referenceContext = intersector.FindNearest(centerOfWall, XYZ.BasisZ);

			if (referenceContext != null)
			{
				var reference     = referenceContext.GetReference();
				var referencePt   = reference.GlobalPoint;
				var e             = currentDoc.GetElement(reference, out var linkDoc);
				var levelId       = e.LevelId;

				using (Transaction t = new Transaction(currentDoc))
				{
					// A transaction starts only when the document has none open, so inside a
					// caller's transaction the edits become part of it.
					if (!currentDoc.IsModifiable)
					{
						t.Start("Set Wall Top Constraint and Offset");
					}

					if (setTopConstraint && levelId != ElementId.InvalidElementId)
					{
						var topLevel = (Level) currentDoc.GetElement(levelId);
						// Offset from the hit element's level to the hit point. Example: hit Z
						// 12.0 and level elevation 10.0 give an offset of 2.0.
						var topOffset = referencePt.Z - topLevel.ProjectElevation;

						// A failing Set is swallowed, so the level may be applied while the offset
						// is not.
						try {
							w.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(levelId);
							w.get_Parameter(BuiltInParameter.WALL_TOP_OFFSET).Set(topOffset);
						} catch {
							// ignored
						}

						if (t.HasStarted())
						{
							t.Commit();
						}
					}
					else
					{
						// f1 is the face with the lowest center Z. Example: bottom at Z 0 and a
						// hit at Z 9.5 give an unconnected height of 9.5.
						GetTopAndBottomFacesOfWall(w, out var f0, out var f1);
						var bottomFace = f1; // get the bottom face
						var pt = bottomFace.Evaluate(bottomFace.GetFaceCenter()); // a point on the bottom face
						var diff = referencePt.Z - pt.Z; // the difference between the point on the face and the reference object Z

						Parameter p = w.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);

						try
						{
							p.Set(diff);
						}
						catch
						{
							// ignored
						}
					}

					if (t.HasStarted())
					{
						t.Commit();
					}
				}
			}
			else
			{
				// same as above but for something that does not provide a face to reference
				var intersector2      = new ReferenceIntersector(new ElementClassFilter(typeof(Level)), FindReferenceTarget.Face, view3d);
				var referenceContext2 = intersector2.FindNearest(centerOfWall, XYZ.BasisZ);

				if (referenceContext2 != null)
				{
					var reference     = referenceContext2.GetReference();

					// As above, a transaction is started only when the caller has none open.
					using (Transaction t = new Transaction(currentDoc))
					{
						if (!currentDoc.IsModifiable) t.Start("Set Wall Top Constraint");
						// The reference's element id is the hit level, and it becomes the wall's
						// top constraint.
						w.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE).Set(reference.ElementId);
						if (t.HasStarted()) t.Commit();
					}
				}
			}
		}

		public static Solid GetWallSolid(Wall w)
		{
			return GetWallSolid(w, null);
		}

		/// <summary>
		/// The default options request references and non-visible objects. Only top-level geometry
		/// objects are checked, and the first Solid with at least one face wins, which skips the
		/// empty solids a geometry list can hold; null comes back when none is found.
		/// </summary>
		public static Solid GetWallSolid(Wall w, Options o)
		{
			var opts = o ?? new Options() {ComputeReferences = true, IncludeNonVisibleObjects = true};
			var wallGeom = w.get_Geometry(opts);

			foreach (var go in wallGeom)
			{
				if (go is Solid solid && solid.Faces.Size > 0)
				{
					return solid;
				}
			}

			return null;
		}

		/// <summary>
		/// Faces are ranked by the Z of a point at each face's center, so top is the highest and
		/// bottom the lowest. Both stay null when the wall has no solid, and they are the same face
		/// if the solid has only one.
		/// </summary>
		public static void GetTopAndBottomFacesOfWall(Wall w, out Face topFace, out Face bottomFace)
		{
			var wallSolid     = GetWallSolid(w);
			topFace    = null;
			bottomFace = null;

			if (wallSolid != null)
			{
				var listOfFaces = wallSolid.Faces.ToList().OrderByDescending(f => f.Evaluate(f.GetFaceCenter()).Z).ToList();
				topFace    = listOfFaces.First();
				bottomFace = listOfFaces.Last();
			}
		}

		/// <summary>
		/// Centroid of the solid that GetWallSolid picks; the upward ray in
		/// ExtendWallToFloorOrRoofAbove starts here.
		/// </summary>
		public static XYZ GetWallCentroid(this Wall w)
		{
			var ws = GetWallSolid(w);
			var wallCentroid = ws.ComputeCentroid();
			return wallCentroid;
		}

		/// <summary>
		/// Uses the first face reference on the requested side, exterior or interior, and hands
		/// that face to FaceNormal.
		/// </summary>
		public static XYZ FaceNormal(this Wall wall, ShellLayerType side)
		{
			var faceReference = Autodesk.Revit.DB.HostObjectUtils.GetSideFaces(wall, side).FirstOrDefault();
			return (wall.GetGeometryObjectFromReference(faceReference) as Face).FaceNormal();
		}

		/// <summary>
		/// Reads the built-in length parameter in Revit internal units.
		/// </summary>
		public static double Length(this Wall wall)
		{
			Parameter length = wall.get_Parameter(BuiltInParameter.CURVE_ELEM_LENGTH);

			return length.AsDouble();
		}

		/// <summary>
		/// Reads the unconnected height parameter in internal units; ExtendWallToFloorOrRoofAbove
		/// writes this same parameter.
		/// </summary>
		public static double Height(this Wall wall)
		{
			Parameter height = wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM);

			return height.AsDouble();
		}

		/// <summary>
		/// Gets the Wall elements stored in the LocationCurve
		/// </summary>
		/// <returns>The elements that form corner.</returns>
		/// <param name="wall">Wall</param>
		/// <param name="endPointIndex">An endpoint index of 0 or 1</param>
		public static IEnumerable<Element> GetElementsThatFormCorner(this Wall wall, int endPointIndex)
		{
			if (endPointIndex > 1 || endPointIndex < 0)
			{
				throw new RalveZoRevitException("End index must be either 0 or 1");
			}

			var walls  = (wall.Location as LocationCurve).get_ElementsAtJoin(endPointIndex);
			foreach (Element w in walls)
			{
				// Yields another joined element only if that element also lists this wall (by id) at
				// one of its own ends, so one-sided joins are left out.
				if (!w.Id.Equals(wall.Id) && w.Location is LocationCurve lc && (lc.get_ElementsAtJoin(0).Cast<Element>().Any(e => e.Id.Equals(wall.Id)) || lc.get_ElementsAtJoin(1).Cast<Element>().Any(e => e.Id.Equals(wall.Id))))
					yield return w;
			}
		}

		/// <summary>
		/// Gets the Wall that forms a corner with another end of another Wall.
		/// </summary>
		/// <returns>The wall that forms corner.</returns>
		/// <param name="wall">Wall.</param>
		/// <param name="endPointIndex">End point index of 0 or 1.</param>
		public static Wall GetWallThatFormsCorner(this Wall wall, int endPointIndex)
		{
			if (endPointIndex > 1 || endPointIndex < 0)
			{
				throw new RalveZoRevitException("End index must be either 0 or 1");
			}

			var walls  = (wall.Location as LocationCurve).get_ElementsAtJoin(endPointIndex);

			foreach (Element w in walls)
			{
				if (!w.Id.Equals(wall.Id))
				{
					if (w.Location is LocationCurve lc)
					{
						// Check both wall ends
						foreach (Element e in lc.get_ElementsAtJoin(0))
						{
							if (e.Id.Equals(wall.Id))
							{
								return w as Wall;
							}
						}

						foreach (Element e in lc.get_ElementsAtJoin(1))
						{
							if (e.Id.Equals(wall.Id))
							{
								return w as Wall;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		///     Determines if the wall is a primary wall at the cornerpoint specified by the index.
		/// </summary>
		/// <param name="wall">Wall</param>
		/// <param name="endPointIndex">An end point index - 0 or 1</param>
		/// <returns><c>true</c>, if wall joins are primary, <c>false</c> otherwise.</returns>
		public static bool IsPrimary(this Wall wall, int endPointIndex)
		{
			if (endPointIndex > 1 || endPointIndex < 0)
			{
				throw new RalveZoRevitException("End index must be either 0 or 1");
			}

			try
			{
				var elementArray = (wall.Location as LocationCurve).get_ElementsAtJoin(endPointIndex);
				if (wall.Id.Equals(elementArray[0]?.Id))
				{
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		///     Make the wall the primary wall at the specified the endpoint index in transaction.
		/// </summary>
		/// <param name="wall">Wall</param>
		/// <param name="endPointIndex">An endpoint index of 0 or 1.</param>
		public static void MakePrimaryAtCorner(this Wall wall, int endPointIndex, IFailuresPreprocessor failuresPreprocessor = null)
		{
			if (endPointIndex > 1 || endPointIndex < 0)
			{
				throw new RalveZoRevitException("End index must be either 0 or 1");
			}

			var location      = wall.Location as LocationCurve;
			var elementArray  = location.get_ElementsAtJoin(endPointIndex);

			if (elementArray.IsEmpty || wall.Id.Equals(elementArray[0].Id))
			{
				return;
			}

			var elements      = new Autodesk.Revit.DB.ElementArray();
			elements.Append(wall);

			foreach (Element element in elementArray)
			{
				if (!wall.Id.Equals(element.Id))
				{
					elements.Append(element);
				}
			}

			UpdateWallJoin(wall.Document, location, endPointIndex, elements, failuresPreprocessor);
		}

		/// <summary>
		///     Make the wall a secondary wall in a tranasction.
		/// </summary>
		/// <param name="wall">Wall</param>
		/// <param name="endPointIndex">An endpoint index of 0 or 1</param>
		public static void MakeSecondaryAtCorner(this Wall wall, int endPointIndex, IFailuresPreprocessor failuresPreprocessor = null)
		{
			if (endPointIndex > 1 || endPointIndex < 0)
			{
				throw new RalveZoRevitException("End index must be either 0 or 1");
			}

			var location      = wall.Location as LocationCurve;
			var elementArray  = location.get_ElementsAtJoin(endPointIndex);

			// Only a wall that leads at this end is demoted; nothing joins at a free end.
			if (elementArray.IsEmpty || !wall.Id.Equals(elementArray[0].Id))
			{
				return;
			}

			var elements = new Autodesk.Revit.DB.ElementArray();
			foreach (Element element in elementArray)
			{
				if (!wall.Id.Equals(element.Id))
				{
					elements.Append(element);
				}
			}

			elements.Append(wall);

			UpdateWallJoin(wall.Document, location, endPointIndex, elements, failuresPreprocessor);
		}

		/// <summary>
		/// Updates the wall join.
		/// </summary>
		/// <param name="doc">Doc.</param>
		/// <param name="location">Location.</param>
		/// <param name="endPointIndex">End point index.</param>
		/// <param name="newElementArray">The new element array.</param>
		public static void UpdateWallJoin(Document doc, LocationCurve location, int endPointIndex, Autodesk.Revit.DB.ElementArray newElementArray, IFailuresPreprocessor failuresPreprocessor = null)
		{
			using (Transaction t = new Transaction(doc))
			{
				try
				{
					t.Start("Change join type at wall end");
					if (failuresPreprocessor != null)
					{
						t.SetFailurePreprocessor(failuresPreprocessor);
					}
					location.set_ElementsAtJoin(endPointIndex, newElementArray);
					t.Commit();
				}
				catch (Exception ex)
				{
					Debug.WriteLine(ex.Message);
					t.RollBack();
				}
			}
		}

		/// <summary>
		/// Returns every wall type in the document whose kind is Curtain.
		/// </summary>
		public static IList<WallType> GetCurtainWallTypes(Document doc)
		{
			return new FilteredElementCollector(doc)
				.OfClass(typeof(WallType))
				.Cast<WallType>()
				.Where(w => w.Kind == WallKind.Curtain).ToList();
		}

		/// <summary>
		/// A wall counts as a curtain wall exactly when it has a curtain grid.
		/// </summary>
		public static bool IsCurtainWall(this Wall wall)
		{
			if (wall.CurtainGrid != null)
				return true;
			else
				return false;
		}

		/// <summary>
		/// Unflipped walls get their orientation turned by π, which reverses it; flipped walls keep
		/// Orientation as it is.
		/// </summary>
		public static XYZ GetCurtainWallOrientation(Wall wall)
		{
			var n = wall.Orientation;

			if (!wall.Flipped)
				n = XYZUtil.RotateUnitVector2D(n, Math.PI);

			return n;
		}

		/// <summary>
		/// Adds up every parameter whose name contains the substring. Example: sides of 0.1 and
		/// 0.15 give 0.25, and a type with no matching parameter gives 0.
		/// </summary>
		public static double CalcMullionWidth(this MullionType mullionType)
		{
			ParameterSet paraSet = mullionType.Parameters;
			double iWidthTotal = 0;
			foreach(Parameter pa in paraSet)
			{
				if(pa.Definition.Name.Contains("Width on side"))
				{
					double iwidth = pa.AsDouble();
					iWidthTotal += iwidth;
				}
			}
			return iWidthTotal;
		}

		/// <summary>
		/// Follows StackedWallOwnerId upward until it reaches the invalid id value -1, then returns
		/// the topmost owner, or the wall itself when it has no owner.
		/// </summary>
		public static Wall GetHostCurtainWall(Document doc, Wall curtainWall)
		{
			var rootCurtainWall = curtainWall;
			while (rootCurtainWall.StackedWallOwnerId.IntegerValue != -1)
				rootCurtainWall = doc.GetElement(rootCurtainWall.StackedWallOwnerId) as Wall;

			return rootCurtainWall;
		}

		/// <summary>
		/// Adds the chosen ids from this grid, then recurses into every panel hosted in a nested
		/// curtain wall and appends those results. This walks nested walls to any depth, with
		/// depth-first order in the result.
		/// </summary>
		public static List<ElementId> GetNestedCurtainWallElements(Document doc, Wall curtainWall, NnestedCurtainWallElementType cwElementType)
		{
			var returnElementIds = new List<ElementId>();

			if (cwElementType == NnestedCurtainWallElementType.UGridlines)
			{
				returnElementIds.AddRange(curtainWall.CurtainGrid.GetUGridLineIds());
			}

			if (cwElementType == NnestedCurtainWallElementType.VGridlines)
			{
				returnElementIds.AddRange(curtainWall.CurtainGrid.GetVGridLineIds());
			}

			if (cwElementType == NnestedCurtainWallElementType.Mullions)
			{
				// we ONLY want to keep the visible mullions contained in the grid and ignore panels
				foreach (var mullionId in curtainWall.CurtainGrid.GetMullionIds().Where(mullionId => doc.GetElement(mullionId) is Mullion mullion && !mullion.Invisible))
				{
					returnElementIds.Add(doc.GetElement(mullionId).Id);
				}
			}

			// Panels are scanned whatever kind was chosen, because nested walls can hold U or V
			// gridlines and mullions too.
			foreach (var panelId in curtainWall.CurtainGrid.GetPanelIds())
			{
				if (doc.GetElement(panelId) is Panel panel)
				{
					var hostPanelId = panel.FindHostPanel();

					if (hostPanelId.IntegerValue != -1)
					{
						if (doc.GetElement(hostPanelId) is Wall hostPanel)
						{
							var nestedIds = GetNestedCurtainWallElements(doc, hostPanel, cwElementType);

							if (nestedIds != null && nestedIds.Count() > 0)
								returnElementIds.AddRange(nestedIds);
						}
					}
				}
			}

			return returnElementIds;
		}

		/// <summary>
		/// Every id must belong to a CurtainGridLine, such as the U or V results of
		/// GetNestedCurtainWallElements. Each segment curve of every line goes into one flat list,
		/// in id order.
		/// </summary>
		public static ICollection<Curve> GetGridLineSegments(Document doc, IEnumerable<ElementId> ids)
		{
			IList<Curve> curves = new List<Curve>();

			foreach(var id in ids)
			{
				var line = doc.GetElement(id) as CurtainGridLine;

				foreach (Curve curve in line.AllSegmentCurves)
				{
					curves.Add(curve);
				}
			}

			return curves;
		}

		#endregion
	}
}
