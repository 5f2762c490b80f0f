// Stand-in for the Elements geometry library: an affine transform (rotation about Z, then translation).
using System;

namespace Elements.Geometry
{
    public class Transform
    {
        private Vector3 xAxis = new Vector3(1, 0, 0), yAxis = new Vector3(0, 1, 0), zAxis = Vector3.ZAxis, origin;

        public Transform()
        {
        }

        /// <summary>A rotation of rotation degrees about Z followed by a move by (x, y, z).</summary>
        public Transform(double x, double y, double z, double rotation = 0.0)
        {
            var radians = rotation * Math.PI / 180.0;
            xAxis = new Vector3(Math.Cos(radians), Math.Sin(radians), 0);
            yAxis = new Vector3(-Math.Sin(radians), Math.Cos(radians), 0);
            origin = new Vector3(x, y, z);
        }

        /// <summary>Adds a translation after what the transform already does.</summary>
        public void Move(Vector3 translation) => origin += translation;

        public Vector3 OfPoint(Vector3 point) => xAxis * point.X + yAxis * point.Y + zAxis * point.Z + origin;
    }
}
