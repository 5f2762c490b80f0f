// Stand-in for the Elements geometry library: a triangle mesh whose vertices carry position, normal and index.
using System.Collections.Generic;

namespace Elements.Geometry
{
    public class Mesh
    {
        public List<Vertex> Vertices { get; } = new List<Vertex>();
        public List<Triangle> Triangles { get; } = new List<Triangle>();

        internal Vertex AddVertex(Vector3 position, Vector3 normal)
        {
            var vertex = new Vertex(position, normal) { Index = Vertices.Count };
            Vertices.Add(vertex);
            return vertex;
        }

        internal void AddTriangle(Vertex a, Vertex b, Vertex c) => Triangles.Add(new Triangle(a, b, c));
    }

    public class Vertex
    {
        public Vector3 Position { get; }
        public Vector3 Normal { get; }
        /// <summary>The position of the vertex in its mesh's Vertices.</summary>
        public int Index { get; internal set; }

        public Vertex(Vector3 position, Vector3 normal)
        {
            Position = position;
            Normal = normal;
        }
    }

    public class Triangle
    {
        public Vertex[] Vertices { get; }

        public Triangle(Vertex a, Vertex b, Vertex c)
        {
            Vertices = new[] { a, b, c };
        }
    }
}
