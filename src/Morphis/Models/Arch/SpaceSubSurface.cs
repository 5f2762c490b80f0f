/*
 * Groups boundary line models into loops, with the first being the outer loop. It also holds the
 * paths laid in the surface and an index that picks which boundary line orients the array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RalveZo.Morphis.Models.Abstract;

namespace RalveZo.Morphis.Models.Arch
{
    public class SpaceSubSurface
    {
        private int arrayOrientationIndex;

        public List<List<LineBasedDataModel>> BoundaryLines { get; set; }

        /// <summary>
        /// Read from BoundaryLines using Linq, returning just the first internal collection, known as the
        /// Boundary Loop;
        /// </summary>
        public List<LineBasedDataModel> BoundaryLoop => BoundaryLines.First();

        public int ArrayOrientationIndex
        {
            get
            {
                // Stored values at or past the loop's line count read back as 0. With four
                // boundary lines, 5 gives 0 and 3 gives 3. Reading needs a non-empty
                // BoundaryLines, because First throws otherwise.
                if (arrayOrientationIndex >= BoundaryLoop.Count())
                {
                    return 0;
                }

                return arrayOrientationIndex;
            }
            set
            {
                arrayOrientationIndex = value;
            }
        }

        public List<Path> Paths { get; set; } = new List<Path>();
    }
}
