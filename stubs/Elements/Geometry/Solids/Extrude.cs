// Stand-in for the Elements geometry library: a profile swept along a direction, as a closed solid.
using System.Linq;

namespace Elements.Geometry.Solids
{
    public class Extrude
    {
        public Solid Solid { get; } = new Solid();

        /// <summary>Sweeps the profile's perimeter height along direction: a bottom, a top and one side face per edge, all facing out.</summary>
        public Extrude(Profile profile, double height, Vector3 direction, bool isVoid)
        {
            var offset = direction.Unitized() * height;
            var bottom = profile.Perimeter.Vertices.ToList();
            if (profile.Perimeter.AreaNormal().Dot(offset) < 0)
                bottom.Reverse();
            var top = bottom.Select(v => v + offset).ToList();
            Solid.Faces.Add(new Face(new Polygon(bottom.AsEnumerable().Reverse().ToList())));
            Solid.Faces.Add(new Face(new Polygon(top)));
            for (var i = 0; i < bottom.Count; i++)
            {
                var j = (i + 1) % bottom.Count;
                Solid.Faces.Add(new Face(new Polygon(new[] { bottom[i], bottom[j], top[j], top[i] })));
            }
        }
    }
}
