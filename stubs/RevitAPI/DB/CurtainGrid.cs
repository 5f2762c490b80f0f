// Stand-in for Revit curtain grids (Autodesk.Revit.DB): a curtain wall's grid lines and their segments, mullions, panels split by the lines, walls nested in panels.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class MullionType : FamilySymbol
    {
        internal MullionType(Document document, double side1, double side2) : base(document, BuiltInCategory.OST_CurtainWallMullions)
        {
            AddParameter(BuiltInParameter.RECT_MULLION_WIDTH1, "Width on side 1", StorageType.Double, side1);
            AddParameter(BuiltInParameter.RECT_MULLION_WIDTH2, "Width on side 2", StorageType.Double, side2);
        }
    }

    public partial class Mullion : FamilyInstance { internal Mullion(Document document) : base(document, BuiltInCategory.OST_CurtainWallMullions) { } }

    /// <summary>A panel fills one cell of its wall's grid, in grid coordinates: u along the wall, v up it, each from 0 to 1.</summary>
    public partial class Panel : FamilyInstance
    {
        internal ElementId hostPanelId = ElementId.InvalidElementId;
        internal double u0, u1 = 1, v0, v1 = 1;
        internal Panel(Document document) : base(document, BuiltInCategory.OST_CurtainWallPanels) { }

        /// <summary>The wall that fills the panel's cell since the panel's type was changed to a wall type.</summary>
        public ElementId FindHostPanel() => hostPanelId;

        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var grid = ((Wall)Document.GetElement(parentId)).CurtainGrid;
            return GeometryMath.Box(new[] { grid.At(u0, v0), grid.At(u1, v1) });
        }

        internal ElementId Embed(WallType type)
        {
            var host = (Wall)Document.GetElement(parentId);
            var grid = host.CurtainGrid;
            var level = (Level)Document.GetElement(host.LevelId);
            var wall = Wall.Create(Document, Line.CreateBound(grid.At(u0, v0), grid.At(u1, v0)), type.Id, level.Id, grid.Z(v1) - grid.Z(v0), grid.Z(v0) - level.Elevation, false, false);
            wall.parentId = host.Id;
            return hostPanelId = wall.Id;
        }
    }

    public partial class Element
    {
        /// <summary>Gives the element another type of its category; a curtain panel given a wall type gets that wall in its cell, whose id comes back.</summary>
        public ElementId ChangeTypeId(ElementId typeId)
        {
            Document.CheckModifiable();
            var type = Document.GetElement(typeId) as ElementType;
            if (this is Panel panel && type is WallType wallType) return panel.Embed(wallType);
            if (type == null || type.bic != bic) throw new Exceptions.ArgumentException("typeId is not a type of the element's category.");
            this.typeId = typeId;
            return ElementId.InvalidElementId;
        }
    }

    /// <summary>A curtain wall's grid: its lines, mullions and panels are the elements it owns.</summary>
    public partial class CurtainGrid
    {
        readonly Wall wall;
        internal CurtainGrid(Wall wall) { this.wall = wall; }
        IEnumerable<Element> Owned => wall.Document.All.Where(e => e.parentId == wall.Id);
        public ICollection<ElementId> GetUGridLineIds() => Owned.OfType<CurtainGridLine>().Where(l => l.IsUGridLine).Select(l => l.Id).ToList();
        public ICollection<ElementId> GetVGridLineIds() => Owned.OfType<CurtainGridLine>().Where(l => !l.IsUGridLine).Select(l => l.Id).ToList();
        public ICollection<ElementId> GetMullionIds() => Owned.OfType<Mullion>().Select(m => m.Id).ToList();
        public ICollection<ElementId> GetPanelIds() => Owned.OfType<Panel>().Select(p => p.Id).ToList();

        internal double Z(double v) => wall.BaseZ + v * (wall.TopZ - wall.BaseZ);
        internal XYZ At(double u, double v) { var p = wall.Curve.Evaluate(u, true); return new XYZ(p.X, p.Y, Z(v)); }

        /// <summary>A U line runs along the wall at the position's height, a V line stands at its place along the wall;
        /// it splits the panels it crosses, or only the one holding the position.</summary>
        public CurtainGridLine AddGridLine(bool isUGridLine, XYZ position, bool oneSegmentOnly)
        {
            var c = wall.Curve;
            var u = (c.Project(new XYZ(position.X, position.Y, c.GetEndPoint(0).Z)).Parameter - c.t0) / (c.t1 - c.t0);
            var v = (position.Z - wall.BaseZ) / (wall.TopZ - wall.BaseZ);
            var at = isUGridLine ? v : u;
            var panels = Owned.OfType<Panel>().Where(p => p.hostPanelId == ElementId.InvalidElementId && (isUGridLine ? p.v0 < v && v < p.v1 : p.u0 < u && u < p.u1)).ToList();
            if (oneSegmentOnly) panels = panels.Where(p => isUGridLine ? p.u0 <= u && u <= p.u1 : p.v0 <= v && v <= p.v1).Take(1).ToList();
            if (panels.Count == 0) throw new Exceptions.ArgumentException("The position is not inside a panel of the curtain grid.");

            var line = wall.Document.Add(new CurtainGridLine(wall.Document) { parentId = wall.Id, IsUGridLine = isUGridLine, at = at });
            if (oneSegmentOnly) (line.from, line.to) = isUGridLine ? (panels[0].u0, panels[0].u1) : (panels[0].v0, panels[0].v1);
            foreach (var p in panels)
            {
                var half = wall.Document.Add((Panel)p.Copy());
                if (isUGridLine) { p.v1 = at; half.v0 = at; } else { p.u1 = at; half.u0 = at; }
            }
            return line;
        }
    }

    /// <summary>A grid line at a place in its grid (height for U, along the wall for V), spanning from..to the other way.</summary>
    public partial class CurtainGridLine : Element
    {
        internal double at, from, to = 1;
        internal CurtainGridLine(Document document) : base(document, BuiltInCategory.OST_CurtainGrids) { }
        public bool IsUGridLine { get; internal set; }
        XYZ Point(double s) { var grid = ((Wall)Document.GetElement(parentId)).CurtainGrid; return IsUGridLine ? grid.At(s, at) : grid.At(at, s); }

        /// <summary>The line's pieces between the grid lines that cross it.</summary>
        public CurveArray AllSegmentCurves
        {
            get
            {
                var cuts = Document.All.OfType<CurtainGridLine>().Where(l => l.parentId == parentId && l.IsUGridLine != IsUGridLine && l.from < at && at < l.to && from < l.at && l.at < to)
                    .Select(l => l.at).Concat(new[] { from, to }).Distinct().OrderBy(s => s).ToList();
                var array = new CurveArray();
                for (int i = 0; i + 1 < cuts.Count; i++) array.Append(Line.CreateBound(Point(cuts[i]), Point(cuts[i + 1])));
                return array;
            }
        }

        /// <summary>Places mullions of the type on the segment, or on every segment of the line.</summary>
        public ElementSet AddMullions(Curve gridLineSegment, MullionType mullionType, bool oneSegmentOnly)
        {
            Document.CheckModifiable();
            var set = new ElementSet();
            foreach (Curve segment in AllSegmentCurves)
                if (!oneSegmentOnly || segment.Distance(gridLineSegment.Evaluate(0.5, true)) < 1e-6)
                {
                    var mullion = Document.Add(new Mullion(Document) { parentId = parentId, typeId = mullionType.Id });
                    mullion.Location = new LocationCurve(mullion, segment);
                    set.Insert(mullion);
                }
            return set;
        }
    }
}
