// Stand-in for the Elements geometry library: a planar profile bounded by a perimeter polygon.
namespace Elements.Geometry
{
    public class Profile
    {
        public Polygon Perimeter { get; }

        public Profile(Polygon perimeter)
        {
            Perimeter = perimeter;
        }
    }
}
