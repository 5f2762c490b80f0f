// Stand-in for Revit views (Autodesk.Revit.DB): plans, 3D views, sections, elevations and callouts with crop and section boxes, elevation markers, sheets, viewports, scope boxes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(Document document) : base(document, BuiltInCategory.INVALID) { }
        public ViewFamily ViewFamily { get; internal set; }
    }

    /// <summary>A view: a frame (right, up, toward the viewer) with a crop box in frame coordinates; it shows what lies in its volume.</summary>
    public partial class View : Element
    {
        internal ViewType viewType;
        internal Transform frame = Transform.Identity;
        internal XYZ cropMin = XYZ.Zero, cropMax = XYZ.Zero;
        internal bool cropActive;
        internal int scale = 96;
        internal ElementId sketchPlaneId = ElementId.InvalidElementId, primaryViewId = ElementId.InvalidElementId;

        internal View(Document document, ViewType viewType, BuiltInCategory category = BuiltInCategory.OST_Views) : base(document, category)
        {
            this.viewType = viewType;
            AddParameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP, "Scope Box", StorageType.ElementId, ElementId.InvalidElementId).changed = p => ((View)p.Element).CropToScopeBox();
        }

        public ViewType ViewType => viewType;
        public override string Name
        {
            get => name;
            set
            {
                Document.CheckModifiable();
                if (Taken(value)) throw new Exceptions.ArgumentException("Name must be unique among views of this type.");
                name = value;
            }
        }
        bool Taken(string n) => Document.All.OfType<View>().Any(v => v != this && v.viewType == viewType && v.name == n);
        internal string FreeName(string baseName, string firstSuffix = "")
        {
            var n = baseName + firstSuffix;
            for (int i = 1; Taken(n); i++) n = baseName + (firstSuffix == "" ? " (" + i + ")" : " " + i);
            return n;
        }

        public int Scale
        {
            get => scale;
            set { Document.CheckModifiable(); scale = value > 0 ? value : throw new Exceptions.ArgumentOutOfRangeException("Scale"); }
        }
        public BoundingBoxXYZ CropBox
        {
            get => new BoundingBoxXYZ { Transform = Frame(), Min = cropMin, Max = cropMax, Enabled = cropActive };
            set { Document.CheckModifiable(); cropMin = value.Min; cropMax = value.Max; frame = new Transform(value.Transform); }
        }
        public bool CropBoxActive { get => cropActive; set { Document.CheckModifiable(); cropActive = value; } }
        public XYZ ViewDirection => Frame().BasisZ;
        public XYZ UpDirection => Frame().BasisY;
        public XYZ RightDirection => Frame().BasisX;
        public SketchPlane SketchPlane
        {
            get => Document.GetElement(sketchPlaneId) as SketchPlane;
            set { Document.CheckModifiable(); sketchPlaneId = value?.Id ?? ElementId.InvalidElementId; }
        }
        public ElementId GetPrimaryViewId() => primaryViewId;

        public ElementId Duplicate(ViewDuplicateOption duplicateOption)
        {
            Document.CheckModifiable();
            // Dependent copies are allowed here only from plan views that are not themselves
            // dependent. Revit also makes dependent views of sections, elevations and callouts.
            if (this is ViewSheet || (duplicateOption == ViewDuplicateOption.AsDependent && (primaryViewId != ElementId.InvalidElementId || !(this is ViewPlan))))
                throw new Exceptions.InvalidOperationException("The view cannot be duplicated with this option.");
            var copy = (View)Copy();
            copy.primaryViewId = duplicateOption == ViewDuplicateOption.AsDependent ? Id : ElementId.InvalidElementId;
            copy.name = FreeName(name + (duplicateOption == ViewDuplicateOption.AsDependent ? " - Dependent" : " Copy"), " 1");
            Document.Add(copy);
            if (duplicateOption == ViewDuplicateOption.WithDetailing)
                foreach (var e in Document.All.Where(e => e.OwnerViewId == Id && !(e is ViewCropRegion)).ToList())
                {
                    var detail = e.Copy();
                    detail.OwnerViewId = copy.Id;
                    Document.Add(detail);
                }
            return copy.Id;
        }

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        internal virtual Transform Frame() => new Transform(frame);

        internal virtual bool Shows(Element e)
        {
            if (e is ElementType || e is View || e is Sketch || e is SketchPlane || e is ParameterElement || e is ProjectLocation) return false;
            if (e.OwnerViewId != ElementId.InvalidElementId) return e.OwnerViewId == Id || e.OwnerViewId == primaryViewId;
            if (e is Level && (viewType == ViewType.FloorPlan || viewType == ViewType.CeilingPlan)) return false;
            var box = e.get_BoundingBox(null);
            if (box != null && e is Grid) box = new BoundingBoxXYZ { Min = new XYZ(box.Min.X, box.Min.Y, -1e9), Max = new XYZ(box.Max.X, box.Max.Y, 1e9) };
            return box == null || InVolume(box);
        }

        internal virtual bool InVolume(BoundingBoxXYZ box) => !cropActive || Overlaps(Frame(), cropMin, cropMax, box, viewType == ViewType.FloorPlan || viewType == ViewType.CeilingPlan ? 2 : 3);

        /// <summary>Whether a model box overlaps a box given in a frame, on the first dims axes.</summary>
        internal static bool Overlaps(Transform frame, XYZ min, XYZ max, BoundingBoxXYZ box, int dims)
        {
            var local = GeometryMath.Box(Corners(box).Select(frame.Inverse.OfPoint));
            return Enumerable.Range(0, dims).All(i => local.Min[i] <= Math.Max(min[i], max[i]) + 1e-9 && local.Max[i] >= Math.Min(min[i], max[i]) - 1e-9);
        }

        internal static IEnumerable<XYZ> Corners(BoundingBoxXYZ b) =>
            from x in new[] { b.Min.X, b.Max.X } from y in new[] { b.Min.Y, b.Max.Y } from z in new[] { b.Min.Z, b.Max.Z } select b.Transform.OfPoint(new XYZ(x, y, z));

        /// <summary>Crop box around the model's extents, in this view's frame.</summary>
        internal void FitCrop()
        {
            var inv = Frame().Inverse;
            var box = GeometryMath.Box(Document.All.Where(e => !(e is View) && !(e is ElementType) && e.OwnerViewId == ElementId.InvalidElementId)
                .SelectMany(e => e.GeometryPoints(new Options())).Select(inv.OfPoint)) ?? new BoundingBoxXYZ();
            cropMin = box.Min; cropMax = box.Max;
        }

        void CropToScopeBox()
        {
            if (!(Document.GetElement(get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).AsElementId()) is ScopeBox sb)) return;
            var local = GeometryMath.Box(sb.corners.Select(Frame().Inverse.OfPoint));
            cropMin = new XYZ(local.Min.X, local.Min.Y, cropMin.Z);
            cropMax = new XYZ(local.Max.X, local.Max.Y, cropMax.Z);
            cropActive = true;
        }

        internal static ViewFamilyType TypeOf(Document document, ElementId typeId, params ViewFamily[] families) =>
            document.GetElement(typeId) is ViewFamilyType t && families.Contains(t.ViewFamily) ? t
                : throw new Exceptions.ArgumentException("The view family type is not of the needed view family.");
    }

    /// <summary>A view's crop region: an element of the Viewers category that depends on its view; turning it turns the view's frame.</summary>
    internal sealed partial class ViewCropRegion : Element
    {
        internal ViewCropRegion(View view) : base(view.Document, BuiltInCategory.OST_Viewers) { parentId = view.Id; OwnerViewId = view.Id; name = "Crop region"; }
        internal override void Place(Transform transform)
        {
            var view = (View)Document.GetElement(parentId);
            view.frame = transform.Multiply(view.frame);
        }
    }

    public partial class ViewCropRegionShapeManager
    {
        readonly View view;
        internal ViewCropRegionShapeManager(View view) { this.view = view; }

        /// <summary>Crops to the loop: the crop box becomes the loop's extents in the view's frame.</summary>
        public void SetCropShape(CurveLoop boundary)
        {
            view.Document.CheckModifiable();
            if (boundary.IsOpen()) throw new Exceptions.ArgumentException("The boundary is not a closed loop.");
            var local = boundary.Points().Select(view.Frame().Inverse.OfPoint).ToList();
            if (local.Any(p => Math.Abs(p.Z - local[0].Z) > 1e-6)) throw new Exceptions.ArgumentException("The boundary does not lie in the view's plane.");
            // Only the loop's extents in the view plane are kept, so an L-shaped loop crops to its
            // bounding rectangle. Revit keeps a non-rectangular crop shape as drawn.
            var box = GeometryMath.Box(local);
            view.cropMin = new XYZ(box.Min.X, box.Min.Y, view.cropMin.Z);
            view.cropMax = new XYZ(box.Max.X, box.Max.Y, view.cropMax.Z);
        }
    }

    public partial class ViewPlan : View
    {
        internal ViewPlan(Document document, ViewType viewType) : base(document, viewType) { }
        public Level GenLevel => Document.GetElement(LevelId) as Level;

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var type = TypeOf(document, viewFamilyTypeId, ViewFamily.FloorPlan, ViewFamily.CeilingPlan);
            var level = document.GetElement(levelId) as Level ?? throw new Exceptions.ArgumentException("levelId is not a level.");
            var plan = document.Add(new ViewPlan(document, type.ViewFamily == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : ViewType.FloorPlan) { LevelId = levelId, typeId = viewFamilyTypeId });
            plan.name = plan.FreeName(level.Name);
            plan.FitCrop();
            return plan;
        }

        /// <summary>Plan view range: from the level up to 7.5 feet above it.</summary>
        internal override bool InVolume(BoundingBoxXYZ box)
        {
            var z = GenLevel?.Elevation ?? 0;
            // The range is fixed at the level up to 7.5 feet above it, and ceiling plans get the
            // same range as floor plans. In Revit each plan reads its range from its own view
            // range settings, which the user can change.
            return box.Max.Z >= z - 1e-9 && box.Min.Z <= z + 7.5 && base.InVolume(box);
        }
    }

    public partial class View3D : View
    {
        internal BoundingBoxXYZ sectionBox;
        internal bool sectionBoxActive;
        internal View3D(Document document) : base(document, ViewType.ThreeD) { }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            TypeOf(document, viewFamilyTypeId, ViewFamily.ThreeDimensional);
            var dir = new XYZ(-1, -1, 1).Normalize();
            var right = XYZ.BasisZ.CrossProduct(dir).Normalize();
            var view = document.Add(new View3D(document) { typeId = viewFamilyTypeId, frame = new Transform { BasisX = right, BasisY = dir.CrossProduct(right), BasisZ = dir } });
            view.name = view.FreeName("3D View", " 1");
            view.FitCrop();
            return view;
        }

        public bool IsSectionBoxActive => sectionBoxActive;
        public void SetSectionBox(BoundingBoxXYZ boundingBox)
        {
            Document.CheckModifiable();
            sectionBox = new BoundingBoxXYZ { Min = boundingBox.Min, Max = boundingBox.Max, Transform = new Transform(boundingBox.Transform), Enabled = true };
            sectionBoxActive = true;
        }
        public BoundingBoxXYZ GetSectionBox() =>
            sectionBox == null ? GeometryMath.Box(Document.All.Where(e => !(e is View) && !(e is ElementType)).SelectMany(e => e.GeometryPoints(new Options()))) ?? new BoundingBoxXYZ()
                : new BoundingBoxXYZ { Min = sectionBox.Min, Max = sectionBox.Max, Transform = new Transform(sectionBox.Transform) };

        internal override bool InVolume(BoundingBoxXYZ box) =>
            (!sectionBoxActive || Overlaps(sectionBox.Transform, sectionBox.Min, sectionBox.Max, box, 3)) && base.InVolume(box);
    }

    public partial class ViewSection : View
    {
        internal int markerIndex = -1;
        internal ViewSection(Document document, ViewType viewType) : base(document, viewType) { }

        internal override Transform Frame() => Document.GetElement(parentId) is ElevationMarker m && markerIndex >= 0 ? m.FrameFor(markerIndex) : base.Frame();

        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
        {
            var type = TypeOf(document, viewFamilyTypeId, ViewFamily.Section, ViewFamily.Detail);
            var view = document.Add(new ViewSection(document, type.ViewFamily == ViewFamily.Detail ? ViewType.Detail : ViewType.Section)
            {
                typeId = viewFamilyTypeId, frame = new Transform(sectionBox.Transform), cropMin = sectionBox.Min, cropMax = sectionBox.Max, cropActive = true
            });
            view.name = view.FreeName("Section", " 1");
            return view;
        }

        public static View CreateCallout(Document document, ElementId parentViewId, ElementId viewFamilyTypeId, XYZ point1, XYZ point2)
        {
            if (point1 == null) throw new Exceptions.ArgumentNullException("point1");
            if (point2 == null) throw new Exceptions.ArgumentNullException("point2");
            var parent = document.GetElement(parentViewId) as View;
            if (parent == null || parent is View3D || parent is ViewSheet) throw new Exceptions.ArgumentException("parentViewId cannot have callouts.");
            var type = TypeOf(document, viewFamilyTypeId, ViewFamily.FloorPlan, ViewFamily.CeilingPlan, ViewFamily.Detail, ViewFamily.Section, ViewFamily.Elevation);
            var callout = type.ViewFamily != ViewFamily.Detail && parent is ViewPlan
                ? (View)new ViewPlan(document, parent.viewType) { LevelId = parent.LevelId }
                : new ViewSection(document, type.ViewFamily == ViewFamily.Detail ? ViewType.Detail : parent.viewType);
            var frame = parent.Frame();
            var local = GeometryMath.Box(new[] { point1, point2 }.Select(frame.Inverse.OfPoint));
            callout.typeId = viewFamilyTypeId; callout.parentId = parentViewId; callout.frame = frame; callout.scale = parent.scale; callout.cropActive = true;
            callout.cropMin = new XYZ(local.Min.X, local.Min.Y, parent.cropMin.Z);
            callout.cropMax = new XYZ(local.Max.X, local.Max.Y, parent.cropMax.Z);
            document.Add(callout);
            callout.name = callout.FreeName("Callout of " + parent.Name);
            return callout;
        }
    }

    /// <summary>Up to four elevation views looking out from a point: index i looks along +Y turned by the marker's rotation plus i quarter turns.</summary>
    public partial class ElevationMarker : Element
    {
        internal int scale;
        internal ElevationMarker(Document document) : base(document, BuiltInCategory.OST_Elev) { }

        public static ElevationMarker CreateElevationMarker(Document document, ElementId viewFamilyTypeId, XYZ origin, int initialViewScale)
        {
            TypeOf(document, viewFamilyTypeId);
            var marker = document.Add(new ElevationMarker(document) { typeId = viewFamilyTypeId, scale = initialViewScale });
            marker.Location = new LocationPoint(marker, origin);
            return marker;
        }
        static void TypeOf(Document document, ElementId typeId) => View.TypeOf(document, typeId, ViewFamily.Elevation);

        IEnumerable<ViewSection> Views => Document.All.OfType<ViewSection>().Where(v => v.parentId == Id && v.markerIndex >= 0);
        public bool IsAvailableIndex(int index) => index >= 0 && index < 4 && Views.All(v => v.markerIndex != index);

        public ViewSection CreateElevation(Document document, ElementId viewPlanId, int index)
        {
            if (!(document.GetElement(viewPlanId) is ViewPlan)) throw new Exceptions.ArgumentException("viewPlanId is not a plan view.");
            if (!IsAvailableIndex(index)) throw new Exceptions.ArgumentException("The index is not available on this marker.");
            var view = document.Add(new ViewSection(document, ViewType.Elevation) { parentId = Id, markerIndex = index, typeId = typeId, scale = scale, cropActive = true });
            var markerNumber = document.All.OfType<ElevationMarker>().ToList().IndexOf(this) + 1;
            view.name = view.FreeName("Elevation " + markerNumber + " - " + (char)('a' + index));
            view.FitCrop();
            return view;
        }

        internal Transform FrameFor(int index)
        {
            var location = (LocationPoint)Location;
            var look = Transform.CreateRotation(XYZ.BasisZ, location.Rotation + index * Math.PI / 2).OfVector(XYZ.BasisY);
            return new Transform { Origin = location.Point, BasisX = look.CrossProduct(XYZ.BasisZ), BasisY = XYZ.BasisZ, BasisZ = -look };
        }
    }

    public partial class ViewSheet : View
    {
        internal ViewSheet(Document document) : base(document, ViewType.DrawingSheet, BuiltInCategory.OST_Sheets) { }
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            // titleBlockTypeId is ignored and no title block is placed on the sheet. Revit puts an
            // instance of that title block type on the new sheet unless the id is invalid.
            var sheet = document.Add(new ViewSheet(document));
            sheet.name = sheet.FreeName("Unnamed");
            return sheet;
        }
        internal override bool Shows(Element e) => e.OwnerViewId == Id;
    }

    public partial class Viewport : Element
    {
        internal Viewport(Document document) : base(document, BuiltInCategory.OST_Viewports) { }
        public ElementId ViewId => parentId;

        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!(document.GetElement(viewSheetId) is ViewSheet)) throw new Exceptions.ArgumentException("viewSheetId is not a sheet.");
            // Any view, a sheet included, passes here as long as no viewport shows it yet. Revit
            // refuses to place a sheet on a sheet, and it lets a legend view go on several sheets.
            if (!(document.GetElement(viewId) is View) || document.All.OfType<Viewport>().Any(v => v.ViewId == viewId))
                throw new Exceptions.ArgumentException("The view cannot be placed on the sheet.");
            var viewport = document.Add(new Viewport(document) { parentId = viewId, OwnerViewId = viewSheetId });
            viewport.Location = new LocationPoint(viewport, point);
            return viewport;
        }
    }

    // Host part (not Revit API): a scope box as the user draws it in Revit's UI; Revit has no class for it, only an element of category OST_VolumeOfInterest.
    public partial class ScopeBox : Element
    {
        internal XYZ[] corners;
        internal ScopeBox(Document document) : base(document, BuiltInCategory.OST_VolumeOfInterest) { }

        // Host part (not Revit API): draws a scope box spanning min to max.
        public static ScopeBox Create(Document document, string name, XYZ min, XYZ max)
        {
            var box = new BoundingBoxXYZ { Min = min, Max = max };
            return document.Add(new ScopeBox(document) { name = name, corners = Corners(box).ToArray() });
        }

        static IEnumerable<XYZ> Corners(BoundingBoxXYZ b) => View.Corners(b);
        internal override void Place(Transform transform) => corners = corners.Select(transform.OfPoint).ToArray();

        /// <summary>The box's edges; in a plan view only the horizontal ones (its top and bottom outlines).</summary>
        internal override IEnumerable<GeometryObject> Geometry(Options options)
        {
            // corners are ordered x-major, then y, then z (index = 4x + 2y + z)
            int[][] edges = { new[] { 0, 4 }, new[] { 4, 6 }, new[] { 6, 2 }, new[] { 2, 0 }, new[] { 1, 5 }, new[] { 5, 7 }, new[] { 7, 3 }, new[] { 3, 1 },
                              new[] { 0, 1 }, new[] { 4, 5 }, new[] { 6, 7 }, new[] { 2, 3 } };
            return edges.Take(options?.View != null ? 8 : 12).Select(e => (GeometryObject)Line.CreateBound(corners[e[0]], corners[e[1]]));
        }
    }
}
