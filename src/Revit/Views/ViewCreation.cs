/*
 * Creates Revit views around rooms, levels and scope boxes: room floor plans and callouts cropped
 * to the room outline, isometric 3D views with a padded section box, four-way elevations from one
 * marker per room or one marker per direction, and pairs of sections through a scope box. Several
 * methods open their own Transaction only when the document is not already modifiable, and commit
 * only if they started it, so they run either standalone or inside a caller's transaction. Methods
 * that open none, such as DuplicateViewByScopeBox, CreateElevationsByScopeBox, CreateElement3DView
 * and CreateSection, rely on a transaction the caller already has open. String overloads resolve
 * elements by unique id and forward to the ElementId overloads. The scope box helpers turn the
 * box's plan-view curves into a flat loop or an extruded solid, whose side faces then drive marker
 * placement and section sizing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using RalveZo.Common.Enums.Revit;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;
using M = RalveZo.Common.Math.Math;

namespace RalveZo.Revit.Views
{
    public static class ViewCreation
    {
        /// <summary>
        /// Looks up the room by id and forwards to the Room overload; an element that is not a Room
        /// arrives there as null.
        /// </summary>
        public static ViewPlan CreateRoomPlan(Document doc, ElementId roomId, ElementId planViewTypeId, double cropOffset, bool rotate)
        {
            Room room = doc.GetElement(roomId) as Room;

            return CreateRoomPlan(doc, room, planViewTypeId, cropOffset, rotate);
        }

        /// <summary>
        /// Builds a plan on the room's level, then rotates and crops it to the room's outer
        /// boundary, which RoomUtil pads by cropOffset.
        /// </summary>
        public static ViewPlan CreateRoomPlan(Document doc, Room room, ElementId planViewTypeId, double cropOffset, bool rotate)
        {

            using (Transaction t = new Transaction(doc))
            {
                var levelId = room.LevelId;

                // A document that is already modifiable means a caller's transaction is open, so
                // none is started here and the HasStarted checks below skip the commit.
                if (!doc.IsModifiable) t.Start("Create Room Views");
                CurveLoop roomOutline = RoomUtil.GetRoomOuterBoundary(room, cropOffset);

                // The plan is created before the outline is checked, so a room without an outline
                // still yields a plain plan on its level.
                ViewPlan floorplan = ViewPlan.Create(doc, planViewTypeId, levelId);

                // With no outline the new plan is returned uncropped and unrotated.
                if (roomOutline == null) { if (t.HasStarted()) t.Commit(); return floorplan; }

                if (rotate)
                {
                    // The angle is rounded to four decimals, as is 90 degrees, and neither 90 degrees
                    // nor zero turns the view.
                    var angleToRotate = Math.Round(ViewUtil.FindAngleToRotate(roomOutline), 4);
                    // Comparing after rounding both sides to four decimals lets an angle such as
                    // 1.57079 match the rounded 90-degree value, so near-square turns are skipped
                    // as well as exact ones.
                    if (angleToRotate != Math.Round(M.Angle2Rads(90.0), 4) && angleToRotate != 0)
                        ViewUtil.RotateView(floorplan, angleToRotate);
                }

                // Cropping comes after rotation, so the crop loop is applied to a view that
                // already has its final orientation.
                ViewCropUtil.CropViewToCurveLoop(floorplan, roomOutline);
                if(t.HasStarted()) t.Commit();

                return floorplan;
            }
        }

        /// <summary>
        /// Thin wrapper: a room is handled like any other element, boxed by its model bounding box.
        /// </summary>
        public static View3D CreateRoom3DView(Room r, ElementId threeDViewType, double cropOffset)
        {
            return CreateElement3DView(r, threeDViewType, cropOffset);
        }

        /// <summary>
        /// Sizes the section box from the element's model bounding box (no view is passed), grown
        /// by cropOffset on every side along that box's own axes.
        /// </summary>
        public static View3D CreateElement3DView(Element r, ElementId threeDViewType, double cropOffset)
        {
            // Create the new 3D view
            View3D view3D = View3D.CreateIsometric(r.Document, threeDViewType);

            // Set the section box
            var roomBox = r.get_BoundingBox(null);

            // Set offsets in 3D to cropped view mode
            XYZ offsetX = roomBox.Transform.BasisX * cropOffset;
            // Scaling each basis vector of the box transform keeps the padding aligned with the
            // box even when that transform is rotated.
            XYZ offsetY = roomBox.Transform.BasisY * cropOffset;
            XYZ offsetZ = roomBox.Transform.BasisZ * cropOffset;

            // With an identity transform and cropOffset 2, Max moves by (+2,+2,+2) and Min by
            // (-2,-2,-2), so each dimension grows by 4.
            roomBox.Max = roomBox.Max + offsetX + offsetY + offsetZ;
            roomBox.Min = roomBox.Min - offsetX - offsetY - offsetZ;

            view3D.SetSectionBox(roomBox);

            return view3D;
        }

        /// <summary>
        /// Resolves the view type by unique id string, then forwards to the ElementId overload; the
        /// Document argument is used only for that lookup.
        /// </summary>
        public static View3D CreateElement3DView(Document doc, Element r, string threeDViewType, double cropOffset)
        {
            Element threeDViewTypeElement = doc.GetElement(threeDViewType);

            return CreateElement3DView(r, threeDViewTypeElement.Id, cropOffset);
        }
        /// <summary>
        /// Places one elevation marker at the room's centroid and hangs four views on it, returning
        /// their ids and, through elevationViews, the views themselves. The views are then cropped
        /// vertically according to elevationCrop. The rotate angle turns the marker about a
        /// vertical axis through the room centre.
        /// </summary>
        public static IEnumerable<ElementId> CreateRoomElevationsCardinal(ViewPlan roomPlan, Room r, double rotate, RoomElevationHeight elevationCrop, ElementId elevationViewTypeId, out IList<ViewSection> elevationViews, int scale = 48)
        {
            var doc = roomPlan.Document;
            using (Transaction t = new Transaction(doc))
            {
                elevationViews = new List<ViewSection>();

                // Room center point for elevation placement
                //https://forums.autodesk.com/t5/revit-api-forum/how-do-i-get-a-rooms-centroid/td-p/8445285
                Solid s;
                // ClosedShell can hold several solids; when there is more than one, the one with
                // the largest volume is taken so the centroid falls in the main body of the room.
                var solids = r.ClosedShell;
                if (solids.Any() && solids.Count() > 1)
                    //Get largest
                    s = solids.OrderBy(geo => ((Solid)geo).Volume).Last() as Solid;
                else
                    s = solids.FirstOrDefault() as Solid;

                var roomOutlineCentroid = s.ComputeCentroid();
                // Only X and Y come from the solid's centroid; Z is set to the room level's
                // elevation so the marker lies in the plan's level plane.
                XYZ roomCenter = new XYZ(roomOutlineCentroid.X, roomOutlineCentroid.Y,
                    r.Level.Elevation);

                //create list of id for return
                IList<ElementId> elevationIds = new List<ElementId>();

                // Unlike the other creators, this method needs to open its own transaction; if one
                // is already open on the document it returns the still-empty list without creating
                // anything.
                if (doc.IsModifiable) return elevationIds; // Bail out and return nothing

                t.Start("Create Elevation Views");

                // A null view type id skips all creation, and the transaction is disposed without
                // being committed.
                if (elevationViewTypeId != null)
                {
                    var newMarker = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, roomCenter, scale);

                    var name = r.Name;
                    var number = r.Number;

                    // Create the four wall elevations - this is the order Revit does it, so roomplans are left to right
                    var northElev = newMarker.CreateElevation(doc, roomPlan.Id, 0);
                    northElev.Name = number + " - " + name + " - North";
                    var westElev = newMarker.CreateElevation(doc, roomPlan.Id, 1);
                    westElev.Name = number + " - " + name + " - West";
                    var southElev = newMarker.CreateElevation(doc, roomPlan.Id, 2);
                    southElev.Name = number + " - " + name + " - South";
                    var eastElev = newMarker.CreateElevation(doc, roomPlan.Id, 3);
                    eastElev.Name = number + " - " + name + " - East";

                    elevationViews.Add(northElev);
                    elevationViews.Add(westElev);
                    elevationViews.Add(southElev);
                    elevationViews.Add(eastElev);

                    // Set return ids
                    elevationIds.Add(northElev.Id);
                    elevationIds.Add(westElev.Id);
                    elevationIds.Add(southElev.Id);
                    elevationIds.Add(eastElev.Id);

                    // Use line element to axis orientation
                    Line axis = Line.CreateBound(roomCenter, roomCenter + XYZ.BasisZ);
                    // If orientation is ~ 180, rotate by 90 to make sure there are proper cuts for elevations
                    if (rotate > 3 && rotate < 3.3)
                    {
                        // For rotate = 3.14 the angle is halved to 1.57 and applied twice, once
                        // here and once below, so the total turn is still 3.14 but it happens as
                        // two quarter turns.
                        rotate /= 2;
                        ElementTransformUtils.RotateElement(doc, newMarker.Id, axis, rotate);
                    }

                    // In the ordinary case this is the only rotation, by the full angle passed in.
                    ElementTransformUtils.RotateElement(doc, newMarker.Id, axis, rotate);

                    // Cropping below runs after this commit.
                    if (t.HasStarted()) t.Commit();


                    //Crop the elevation views per requested settings
                    Func<ViewSection, object, ViewSection> cropMethod;
                    // Each choice wraps a ViewCropUtil method that sets a different top for the
                    // crop; any other enum value falls back to room height.
                    switch (elevationCrop)
                    {
                        case RoomElevationHeight.RoomHeight:
                            cropMethod = (section, roomp) => ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(section, roomp as Room);
                            break;
                        case RoomElevationHeight.BottomOfFloorOrRoof:
                            cropMethod = (section, roomp) => ViewCropUtil.AdjustElevationCropBoundaryToFloorRoofAbove(section, roomp as Room);
                            break;
                        case RoomElevationHeight.TopOfWall:
                            cropMethod = (section, roomp) => ViewCropUtil.AdjustElevationCropBoundaryToTopOfWall(section, roomp as Room);
                            break;
                        default:
                            cropMethod = (section, roomp) => ViewCropUtil.AdjustElevationCropBoundaryToRoomHeight(section, roomp as Room);
                            break;
                    }

                    foreach (ViewSection vs in elevationViews)
                        cropMethod(vs, r);

                    return elevationIds;
                }

                return elevationIds;
            }
        }

        /// <summary>
        /// Creates a rectangular callout in parentview that encloses the room's finish-face
        /// boundary plus one unit on every side, then rotates it with the same rule CreateRoomPlan
        /// uses.
        /// </summary>
        public static View CreateRoomPlanAsCallout(Document doc, Room room, View parentview, ElementId planViewTypeId, double cropOffset)
        {
            using (Transaction t = new Transaction(doc))
            {
                XYZ corner01 = null;
                XYZ corner02 = null;
                CurveLoop loopinsideroom = null;

                if (!doc.IsModifiable) t.Start("Create Room Views");

                // Find boundaries

                var boundSetting = new SpatialElementBoundaryOptions
                {
                    SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish,
                    StoreFreeBoundaryFaces = true
                };

                // One-to-many boundary elements, attention for rooms which does not have any boundary
                IList<IList<BoundarySegment>> boundarySegs = room.GetBoundarySegments(boundSetting);

                if (boundarySegs != null && boundarySegs.Count > 0)
                {
                    // Only the first loop is used, which the code treats as the outer boundary;
                    // any inner loops from islands are ignored.
                    List<BoundarySegment> outerbound = boundarySegs.ElementAt(0).ToList();

                    List<Curve> outerboundCurves = new List<Curve>();
                    foreach (BoundarySegment b in outerbound) outerboundCurves.Add(b.GetCurve());

                    // Adjacent collinear lines are merged before the extents are read, so fewer
                    // curves are scanned and FindAngleToRotate later sees whole edges.
                    loopinsideroom = CurveUtil.JoinAdjacentLinesInCurves(outerboundCurves);

                    // Extents are read from start points only; in a closed loop these are all the
                    // vertices, but an arc bulging past its end points is not counted.
                    var xmin = loopinsideroom.Cast<Curve>().Min(x => x.GetEndPoint(0).X);
                    var ymin = loopinsideroom.Cast<Curve>().Min(x => x.GetEndPoint(0).Y);
                    var xmax = loopinsideroom.Cast<Curve>().Max(x => x.GetEndPoint(0).X);
                    var ymax = loopinsideroom.Cast<Curve>().Max(x => x.GetEndPoint(0).Y);

                    // Both corners take the Z of the first curve's start point, so the callout
                    // rectangle lies flat at the boundary's height.
                    corner01 = new XYZ(xmin, ymin, loopinsideroom.Cast<Curve>().FirstOrDefault().GetEndPoint(0).Z);
                    corner02 = new XYZ(xmax, ymax, loopinsideroom.Cast<Curve>().FirstOrDefault().GetEndPoint(0).Z);

                    // Padding is one unit in each of X and Y, so a room spanning (0,0) to (10,8)
                    // gives corners (-1,-1) and (11,9).
                    corner01 = corner01 + XYZ.BasisX.Negate() + XYZ.BasisY.Negate();
                    corner02 = corner02 + XYZ.BasisX + XYZ.BasisY;

                    // This rectangle is used only to work out the rotation angle below; the
                    // callout itself is created from the two corners.
                    loopinsideroom = CurveUtil.CreateRectangleCurveLoopByCornerPoints(corner01, corner02);
                }

                // A room with no boundary leaves both corners null, and no callout is made.
                if (corner01 == null) return null;
                // The callout is created in parentview from the two padded corners of the
                // boundary's extents.
                var view = ViewSection.CreateCallout(doc, parentview.Id, planViewTypeId, corner01, corner02);

                //Rotate
                var angleToRotate = Math.Round(ViewUtil.FindAngleToRotate(loopinsideroom), 4);
                if (angleToRotate != Math.Round(M.Angle2Rads(90.0), 4) && angleToRotate != 0)
                    ViewUtil.RotateView(view, angleToRotate);

                if (t.HasStarted()) t.Commit();
                return view;
            }
        }

        /// <summary>
        /// Creates a plan on the given level and hands the scope box to ViewCropUtil, which
        /// controls the crop.
        /// </summary>
        public static ViewPlan CreatePlanByScopeBox(Document doc, ElementId scopeBoxId, ElementId levelId, ElementId planViewTypeId)
        {
            using (Transaction t = new Transaction(doc))
            {

                if (!doc.IsModifiable) t.Start("Create Scope Box Views");
                ViewPlan plan = ViewPlan.Create(doc, planViewTypeId, levelId);
                ViewCropUtil.SetViewScopeBox(plan, scopeBoxId);
                if (t.HasStarted()) t.Commit();
                return plan;
            }
        }

        /// <summary>
        /// Each string is treated as a unique id; the elements are resolved and their ElementIds
        /// are passed on.
        /// </summary>
        public static ViewPlan CreatePlanByScopeBox(Document doc, string scopeBoxId, string levelId, string planViewTypeId)
        {
            Element scopeBox = doc.GetElement(scopeBoxId);
            Element level = doc.GetElement(levelId);
            Element planViewType = doc.GetElement(planViewTypeId);

            return CreatePlanByScopeBox(doc, scopeBox.Id, level.Id, planViewType.Id);
        }

        /// <summary>
        /// Duplicates the view with the given option, ties the copy's crop to the scope box through
        /// its volume-of-interest parameter, and names it after the source view and the box.
        /// </summary>
        public static View DuplicateViewByScopeBox(Document doc, View v, Element scopeBox, ViewDuplicateOption ops)
        {
            //duplicate view
            ElementId plan2Id = v.Duplicate(ops);
            // The cast gives null if the duplicated element is not a View, and in that case the
            // method returns null.
            View plan2 = doc.GetElement(plan2Id) as View;

            //modify crop boundary
            if (plan2 != null)
            {
                plan2.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBox.Id);
                string name = v.Name;
                plan2.Name = name + " - " + scopeBox.Name;
                return plan2;
            }

            return null;
        }

        /// <summary>
        /// Makes four elevations, one marker per side of the scope box. Each marker sits just
        /// outside the side face whose normal is closest to East, South, West and North in turn,
        /// measured from the project's angle to true north.
        /// </summary>
        public static IList<ViewSection> CreateElevationsByScopeBox(ViewPlan levelPlan, Element scopeBox, ElementId elevationViewTypeId, int scale = 48)
        {

            var doc = levelPlan.Document;
            IList< ViewSection> elevations = new List<ViewSection>();
            // Angle of the active project location at the origin, used to turn the model's Y axis
            // toward the project's own north.
            double angle = doc.ActiveProjectLocation.GetProjectPosition(XYZ.Zero).Angle;
            XYZ directionToMatchFaceNormal =
                XYZUtil.RotateUnitVector2D(new XYZ(0, 1, 0), angle);
            var plancurveloop = MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);
            // If the scope box's plan curves cannot be ordered into a loop, the list is returned
            // empty and no marker is made.
            if (plancurveloop == null) return elevations;

            // A one-unit extrusion is enough here, since only the side faces' normals and centres
            // are read, not the height.
            var boxSolid = GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop>(){plancurveloop}, XYZ.BasisZ, 1.0f);
            // In the flat trapezoidal boundary, there should be a side by the boundry - use this
            var faces = boxSolid.Faces.ToList().Where(f =>
                !f.ComputeNormal(FaceUtil.GetFaceCenter(f)).IsAlmostEqualTo(XYZ.BasisZ) &&
                !f.ComputeNormal(FaceUtil.GetFaceCenter(f)).IsAlmostEqualTo(-XYZ.BasisZ)).ToList();

            // Each name stands for one step of the loop and sets how many steps run, four in all;
            // it is not applied to the views.
            var elevationNames = new[] {"East", "South", "West", "North"};
            var angleToRotate = ViewUtil.FindAngleToRotate(plancurveloop);

            // Turning the northward direction by -90 degrees gives East, the first direction
            // matched.
            directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(directionToMatchFaceNormal, M.Angle2Rads(-90));

            var faceNumber = 0;
            foreach (var name in elevationNames)
            {
                // Picks the side face with the smallest angle between its normal and the current
                // direction; FirstOrDefault yields null if the solid has no side faces.
                var newelevation = CreateElevationMarkerAtFace(
                        
                        faces.OrderBy(f =>
                            {
                                var normal = f.ComputeNormal(FaceUtil.GetFaceCenter(f));
                                return normal.AngleTo(directionToMatchFaceNormal);
                            }).FirstOrDefault(), levelPlan, elevationViewTypeId, scale, angleToRotate
                        ).CreateElevation(doc,
                        levelPlan.Id, faceNumber);
                elevations.Add(newelevation);

                //rotate
                directionToMatchFaceNormal = XYZUtil.RotateUnitVector2D(directionToMatchFaceNormal, M.Angle2Rads(-90));

                faceNumber++;
            }

            return elevations;
        }

        /// <summary>
        /// Cuts two sections through the centroid of the solid made from the scope box, one facing
        /// each of the box's two horizontal directions, and ties both to the box's volume of
        /// interest.
        /// </summary>
        public static IList<ViewSection> CreateSectionsByScopeBox(ViewPlan plan, Element scopeBox, ElementId viewFamilyTypeId)
        {
            var doc = plan.Document;
            IList<ViewSection> sections = new List<ViewSection>();

            using (Transaction t = new Transaction(doc))
            {
                var boxSolid = MakeCubeFromScopeBox(plan, scopeBox);

                // In the flat trapezoidal boundary, there should be a side by the boundry - use this
                var faces = boxSolid.Faces.ToList().Where(f =>
                    !f.ComputeNormal(FaceUtil.GetFaceCenter(f)).IsAlmostEqualTo(XYZ.BasisZ) &&
                    !f.ComputeNormal(FaceUtil.GetFaceCenter(f)).IsAlmostEqualTo(-XYZ.BasisZ)).ToList();

                //Cardinal directions only:
                IList<Face> direction = new List<Face>();
                // A face is kept only if IsParallel, at tolerance 0.0001, reports its normal as
                // different from every normal kept so far; at least two must be kept, because
                // direction[0] and direction[1] are read below.
                foreach (var f in faces)
                {
                    if (direction.Any(x =>
                        x.FaceNormal().IsParallel(f.FaceNormal(), 0.0001))) continue;
                    direction.Add(f);
                }

                //Make 2 sections

                //Calc dimensions to feed into section
                var localcenter = boxSolid.ComputeCentroid();

                // Face one sets the first section's width and height, and face two's width is used
                // as that section's depth.
                var faceOne = direction[0];
                var faceOneNormal = faceOne.FaceNormal();
                var faceOneCurves = faceOne.GetEdgesAsCurveLoops().First();
                double faceOneWidth = 1, faceOneHeight = 1;
                foreach (var c in faceOneCurves)
                {
                    // Edges that are not vertical give the width and vertical edges the height,
                    // in whatever order the loop lists them; both stay 1 if none is found.
                    if (!c.Direction().IsParallel(XYZ.BasisZ, 0.0001))
                        faceOneWidth = c.Length;
                    else
                        faceOneHeight = c.Length;
                }


                // Only the first non-vertical edge of face two is read, since just its horizontal
                // length is needed.
                var faceTwo = direction[1];
                var faceTwoNormal = faceTwo.FaceNormal();
                var faceTwoCurves = faceTwo.GetEdgesAsCurveLoops().First();
                double faceTwoWidth = 1;
                foreach (var c in faceTwoCurves)
                {
                    if (!c.Direction().IsParallel(XYZ.BasisZ, 0.0001))
                    {
                        faceTwoWidth = c.Length;
                        break;
                    }
                }
                
                if (!doc.IsModifiable) t.Start("Create Elevation Views");
                var scopeId = scopeBox.Id;
                // Width and depth are swapped for the second section. For a box 40 by 20 and 10
                // high, with face one's edge 20 and face two's 40, section one is 20 wide, 10 high
                // and 40 deep, and section two is 40 wide, 10 high and 20 deep.
                var sectionOne = CreateSection(doc, viewFamilyTypeId, localcenter, faceOneNormal, faceOneWidth,
                    faceOneHeight, faceTwoWidth);
                // Setting this parameter to the scope box's id puts the section's crop under that
                // scope box.
                sectionOne.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeId);
                sections.Add(sectionOne);

                var sectionTwo = CreateSection(doc, viewFamilyTypeId, localcenter, faceTwoNormal, faceTwoWidth,
                    faceOneHeight, faceOneWidth);
                sectionTwo.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeId);
                sections.Add(sectionTwo);
                
                if (t.HasStarted()) t.Commit();
            }

            return sections;
        }

        public static IList<ViewSection> CreateSectionsByScopeBox(ViewPlan plan, Element scopeBox, string sectionViewId)
        {
            var doc = plan.Document;
            var viewFamilyType = doc.GetElement(sectionViewId);
            return CreateSectionsByScopeBox(plan, scopeBox, viewFamilyType.Id);
        }

        /// <summary>
        /// Reads the scope box's curves as drawn in the given plan view and drops them all to the
        /// lowest start-point Z, giving one flat loop for extrusion. Every geometry object must be
        /// a Curve, or Cast throws.
        /// </summary>
        public static CurveLoop MakeCurveLoopFromScopeBoxInPlanView(ViewPlan levelPlan, Element scopeBox)
        {
            Options opts = new Options();
            opts.View = levelPlan;
            var boxCurves = scopeBox.get_Geometry(opts).Cast<Curve>().ToList();
            var boxZMin = boxCurves.Min(c => c.GetEndPoint(0).Z);

            //flatten to bottom
            IList<Curve> flattenedBox = new List<Curve>();
            foreach (var c in boxCurves)
            {
                // Only straight lines are carried over; any other curve type is left out of the
                // loop.
                var line = c as Line;
                if (line != null)
                {
                    var lineEnd0 = line.GetEndPoint(0);
                    var pt0 = new XYZ(lineEnd0.X, lineEnd0.Y, boxZMin);
                    var lineEnd1 = line.GetEndPoint(1);
                    var pt1 = new XYZ(lineEnd1.X, lineEnd1.Y, boxZMin);

                    var newLine = Line.CreateBound(pt0, pt1);
                    flattenedBox.Add(newLine);
                }
            }

            // CurveUtil orders the flattened lines end to end; callers treat a null result as no
            // loop.
            return CurveUtil.OrderCurvesIntoContinuousCurveLoop(flattenedBox);
        }

        /// <summary>
        /// Extrudes the flattened scope box loop upward by the box's height, taken as the Z span of
        /// its curves' start points.
        /// </summary>
        public static Solid MakeCubeFromScopeBox(ViewPlan levelPlan, Element scopeBox)
        {
            Options opts = new Options();
            opts.View = levelPlan;
            var boxCurves = scopeBox.get_Geometry(opts).Cast<Curve>().ToList();
            var boxZMin = boxCurves.Min(c => c.GetEndPoint(0).Z);
            var boxZMax = boxCurves.Max(c => c.GetEndPoint(0).Z);

            var curveLoop = MakeCurveLoopFromScopeBoxInPlanView(levelPlan, scopeBox);
            return GeometryCreationUtilities.CreateExtrusionGeometry(
                new List<CurveLoop>(){curveLoop}, XYZ.BasisZ, boxZMax - boxZMin);
        }

        /// <summary>
        /// Makes four elevations for a level, one marker at the middle of each side of the level's
        /// extents as seen in a temporary 3D view. Each view name passes through UpdateName with
        /// existingViewNames.
        /// </summary>
        public static IList<ViewSection> CreateElevationsByLevel(ViewPlan levelPlan, ElementId elevationViewTypeId,
            IList<string> existingViewNames, double cropOffset, int scale = 48)
        {
            if (levelPlan == null) throw new ArgumentException("Plan not found.", nameof(levelPlan));
            var doc = levelPlan.Document;
            var level = levelPlan.GenLevel;
            IList<ViewSection> elevations = new List<ViewSection>();

            using (Transaction t = new Transaction(doc))
            {
                // This transaction (a sub-transaction inside the caller's open one) exists only to
                // build a throwaway 3D view so the level's extents can be measured; it is rolled
                // back before anything else is created, so no view survives from this step.
                var temp = doc.IsModifiable ? new SubTransaction(doc) : null;
                // With no outer transaction, a full transaction is started here instead and later
                // rolled back.
                if (temp != null) temp.Start(); else t.Start("TEMP DO NOT COMMIT");

                ElementId threeDViewType = ViewUtil.GetViewTypeIdByType(doc, ViewType.ThreeD);
                View3D view3D = ViewCreation.CreateLevel3DView(level, threeDViewType, cropOffset);
                // Regenerating makes the new view's geometry current before the level's bounding
                // box is read in it.
                doc.Regenerate();

                BoundingBoxXYZ levelBB = level.get_BoundingBox(view3D);
                var minXYZ = levelBB.Min;
                var maxXYZ = levelBB.Max;
                // Min and Max were copied out before the rollback, so the measurement survives
                // after the temporary view is removed.
                if (temp != null) temp.RollBack(); else t.RollBack();

                double levelElev = level.Elevation;

                // The four corners of the level's plan extents, all at the level's elevation.
                XYZ pMax = new XYZ(maxXYZ.X, maxXYZ.Y, levelElev);
                XYZ pMin = new XYZ(minXYZ.X, minXYZ.Y, levelElev);
                XYZ pLtUp = new XYZ(minXYZ.X, maxXYZ.Y, levelElev);
                XYZ pRtDown = new XYZ(maxXYZ.X, minXYZ.Y, levelElev);

                // For extents (0,0) to (100,60) at elevation 10, the markers go to east
                // (100,30,10), south (50,0,10), west (0,30,10) and north (50,60,10).
                XYZ eastAt = ThirdParty.Revit.XYZMath.FindMidPoint(pMax, pRtDown);
                XYZ southAt = ThirdParty.Revit.XYZMath.FindMidPoint(pRtDown, pMin);
                XYZ westAt = ThirdParty.Revit.XYZMath.FindMidPoint(pMin, pLtUp);
                XYZ northAt = ThirdParty.Revit.XYZMath.FindMidPoint(pLtUp, pMax);

                if (!doc.IsModifiable) t.Start("Create Elevation Views");
                var levelName = level.Name;

                foreach (var elevationName in new[] {"East", "South", "West", "North"})
                {
                    var newelevation =
                        ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, new[] {eastAt, southAt, westAt, northAt}[
                            elevations.Count], scale).CreateElevation(doc, levelPlan.Id, elevations.Count);
                    newelevation.UpdateName(levelName + " - " + elevationName, existingViewNames);

                    elevations.Add(newelevation);
                }

                if (t.HasStarted()) t.Commit();
            }

            return elevations;
        }

        /// <summary>
        /// Creates an isometric view whose section box spans the level from just below it up to the
        /// level above, or ten units above its own box if no level above is set.
        /// </summary>
        public static View3D CreateLevel3DView(Level level, ElementId threeDViewType, double cropOffset)
        {
            var doc = level.Document;
            View3D view3D;
            using (Transaction t = new Transaction(doc))
            {
                if (!doc.IsModifiable) t.Start("CreateLevel3DView");
                //crop on level
                // Create the new 3D view
                view3D = View3D.CreateIsometric(doc, threeDViewType);

                // Regenerating lets get_BoundingBox with this view return the level's extents in
                // it.
                doc.Regenerate();
                // Set the section box to bounding box of element and crop through walls above
                var levelBox = level.get_BoundingBox(view3D);

                var upperLevel =
                    doc.GetElement(level.get_Parameter(BuiltInParameter.LEVEL_UP_TO_LEVEL).AsElementId()) as Level;
                // With cropOffset 1, Min becomes the level box Min minus (1,1,1), and Max gets
                // (1,1,-1) added below.
                var minPoint = levelBox.Min - new XYZ(cropOffset, cropOffset, cropOffset);
                XYZ maxPoint;
                if (upperLevel != null)
                    maxPoint = upperLevel.get_BoundingBox(view3D).Max;
                else
                    maxPoint = levelBox.Max + 10 * XYZ.BasisZ;
                // Max is moved out by cropOffset in X and Y like Min, and down by it, so the top
                // sits below the upper level.
                maxPoint += new XYZ(cropOffset, cropOffset, -cropOffset);
                
                var roomSectionBox = new BoundingBoxXYZ() { Enabled = true, Max = maxPoint, Min = minPoint};
                view3D.SetSectionBox(roomSectionBox);

                if (t.HasStarted()) t.Commit();
            }

            return view3D;
        }

        /// <summary>
        /// Places an elevation marker one unit outside the centre of a face, on the plan's level,
        /// and turns it by findAngleToRotate about a vertical axis through that point; the returned
        /// marker has no views yet.
        /// </summary>
        public static ElevationMarker CreateElevationMarkerAtFace(Face face, ViewPlan plan,
            ElementId elevationViewTypeId, int scale, double findAngleToRotate)
        {
            var doc = plan.Document;

            // get square around point on face
            var midpoint = FaceUtil.GetFaceCenter(face);
            var normal = face.ComputeNormal(midpoint);
            var p = face.Evaluate(midpoint);

            // Moving out by the unit normal sets the marker one unit off the face, on the side the
            // face normal points to, at the plan's level height.
            var center = new XYZ(p.X, p.Y, plan.GenLevel.Elevation) + normal.Normalize();

            var newMarker = ElevationMarker.CreateElevationMarker(doc, elevationViewTypeId, center, scale);
            // When marker creation gives null, null is returned and no rotation is attempted.
            if (newMarker == null) return null;

            var axis = Line.CreateBound(center, center + XYZ.BasisZ);
            // If orientation is ~ 180 (as set by ViewUtil.FindAngleToRotate()), rotate by 90 to make sure there are proper cuts for elevations
            if (findAngleToRotate > 3 && findAngleToRotate < 3.3)
            {
                // Same split as in CreateRoomElevationsCardinal: an angle near pi is applied as
                // two equal halves, so the total turn is unchanged.
                findAngleToRotate /= 2;
                ElementTransformUtils.RotateElement(doc, newMarker.Id, axis, findAngleToRotate);
            }

            ElementTransformUtils.RotateElement(doc, newMarker.Id, axis, findAngleToRotate);

            return newMarker;
        }

        /// <summary>
        /// Builds the section's frame: origin at pt, BasisX to the right, BasisY up and BasisZ
        /// along viewDir, using the XYZMath helpers for the first two.
        /// </summary>
        private static Transform GenerateSectionTransform(XYZ pt, XYZ viewDir)
        {
            Transform t = Transform.Identity;
            t.Origin = pt;
            // assume standard right handed coordinate system
            t.set_Basis(0, ThirdParty.Revit.XYZMath.FindRightDirection(viewDir));
            t.set_Basis(1, ThirdParty.Revit.XYZMath.FindUpDirection(viewDir));
            t.set_Basis(2, viewDir);

            return t;
        }

        /// <summary>
        /// The box is centred on the origin in local X and Y, and runs from 0 to depth along local
        /// Z; the transform then places it at centerPt facing viewDirection. For width 20, height
        /// 10 and depth 40, Min is (-10,-5,0) and Max is (10,5,40).
        /// </summary>
        private static BoundingBoxXYZ GenerateSectionBoundingBox(XYZ centerPt, XYZ viewDirection, double width, double height, double depth)
        {
            BoundingBoxXYZ bb = new BoundingBoxXYZ();
            bb.Enabled = true;
            XYZ maxPt = new XYZ(width / 2.0f, height / 2.0f, depth);
            XYZ minPt = new XYZ(-width / 2.0f, -height / 2.0f, 0);
            bb.Max = maxPt;
            bb.Min = minPt;

            var t = GenerateSectionTransform(centerPt, viewDirection);
            if (t == null) return null;
            bb.Transform = t;
            return bb;
        }

        /// <summary>
        /// Builds the oriented box and asks Revit for a section of that view family type; a null
        /// box yields null and no view is created.
        /// </summary>
        public static ViewSection CreateSection(Document doc, ElementId viewFamilyTypeId, XYZ centerPt, XYZ viewDir, double width, double height, double depth)
        {
            var bb = GenerateSectionBoundingBox(centerPt, viewDir, width, height, depth);
            if (bb == null) return null;
            return ViewSection.CreateSection(doc, viewFamilyTypeId, bb);
        }
    }
}
