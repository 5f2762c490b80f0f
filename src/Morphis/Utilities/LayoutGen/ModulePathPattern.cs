/*
 * Fills a line with a weighted random run of module types and turns each type into a rectangle
 * offset to one side of the line. MakePattern picks types by density until the next pick would
 * overrun the length. GenerateModulesAlongLine then lays the picks end to end by parameter. For
 * non-flexible layers it slides the whole run along the line to center any leftover length. The
 * shared Random has a fixed seed, so picks follow the same sequence each time the process starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elements.Geometry;
using RalveZo.Morphis.Models.Arch;
using RalveZo.Morphis.Utilities;

namespace RalveZo.Morphis.Utilities.LayoutGen
{
    public class ModulePathPattern
    {
        private IList<ModuleType> uniqueTypes;
        /// <summary>
        /// Shared by every call, so each pick advances one sequence that all lines draw from.
        /// </summary>
        private static Random random = new Random(100);

        public ModulePathPattern(IEnumerable<ModuleType> uniqueTypes)
        {
            this.uniqueTypes = uniqueTypes.ToList();
        }

        /// <summary>
        /// Builds the type sequence from the layer's module types, then places it using the layer's
        /// width as depth.
        /// </summary>
        public static List<ModuleRectangular> GenerateModulesAlongLine(Line moduleLine, Vector3 offsetDir,
            PathLayerType pathLayerType)
        {
            var generatedModules = MakePattern(moduleLine.Length(), pathLayerType.ModuleTypes);
            var modules = GenerateModulesAlongLine(moduleLine, offsetDir, pathLayerType.Width, generatedModules,
                pathLayerType.IsFlexible);
            return modules;
        }

        public static List<ModuleRectangular> GenerateModulesAlongLine(Line moduleLine, Vector3 offsetDir,
            double moduleDepth, IList<ModuleType> randomModuleTypeList, bool isFlexible)
        {
            var moduleLineLength = moduleLine.Length();
            // With a flexible layer, parameters are measured against the summed target lengths, so
            // the modules stretch to fill the line. For example, a 10-unit line with two 3-unit
            // types gives each module half the line, 5 units.
            if (isFlexible)
            {
                moduleLineLength = randomModuleTypeList.Sum(t => t.TargetLength);
            }

            var modules = new List<ModuleRectangular>();
            var currentLength = 0.0;
            foreach (var moduleType in randomModuleTypeList)
            {
                var moduleWidth = moduleType.TargetLength;
                var lowerBoundParameter = currentLength / moduleLineLength;

                // A parameter past 1 means earlier modules already consumed the whole line.
                if (lowerBoundParameter > 1.0)
                    break;

                var boundRectLower = moduleLine.PointAt(lowerBoundParameter);

                var upperBoundParam = (currentLength + moduleWidth) / moduleLineLength;
                // Clamping keeps the last module from extending past the line end.
                if (upperBoundParam > 1.0)
                    upperBoundParam = 1.0;

                var boundRectUpper = moduleLine.PointAt(upperBoundParam);


                var rect = HyparElementUtilities.MakeRectangleFromEdgePointsAndOffset(boundRectLower, boundRectUpper,
                    offsetDir, moduleDepth);
                var module = new ModuleRectangular(moduleType, moduleLine, rect) { ActualWidth = moduleDepth };
                modules.Add(module);
                currentLength += moduleWidth;
            }

            // Example: a 10-unit line with types of 3 and 4 leaves 3 units, so each module moves
            // 1.5 along the line direction.
            var remainingLength =
                moduleLine.Length() - randomModuleTypeList.Sum(t => t.TargetLength); // assumes adding modules in order
            if (!isFlexible && remainingLength > 0)
            {
                var halfRemainingVector = moduleLine.Direction().Unitized() * (remainingLength / 2.0);
                //these are sections of a continuous circulation line, so shift module loops to center on the circulation line 
                foreach (var module in modules)
                {
                    // Only the boundary loop is translated, not the module line passed to the
                    // module.
                    module.BoundaryLoop.Transform(new Transform(halfRemainingVector.X, halfRemainingVector.Y,
                        halfRemainingVector.Z, 0));
                }
            }

            return modules;
        }

        /// <summary>
        /// Takes in a line length and fills it per module types, and random chance
        /// </summary>
        /// <param name="perimeterModuleLineLength"></param>
        /// <param name="uniqueTypes"></param>
        public static IList<ModuleType> MakePattern(double perimeterModuleLineLength, List<ModuleType> uniqueTypes)
        {
            IList<ModuleType> randomModules = new List<ModuleType>();
            var currentPath = 0.0;

            // A pick that would overrun ends the loop rather than trying a shorter type. For
            // example, at length 10, picks 4 and 4 followed by a 3 stop at 8.
            while (currentPath < perimeterModuleLineLength)
            {
                var type = GetModulePerRandomChance(uniqueTypes);
                // Null comes only from an empty type list.
                if (type == null)
                    break;

                var length = type.TargetLength;

                if (currentPath + length > perimeterModuleLineLength)
                    break;

                randomModules.Add(type);
                currentPath += length;
            }

            return randomModules;
        }

        private static ModuleType GetModulePerRandomChance(IList<ModuleType> modules)
        {
            if (!modules.Any())
                return null;

            // The cast truncates the summed densities, so only the whole-number part sets the
            // range of the draw.
            var totalDensity = (int) modules.Sum(x => x.Density);
            var chance = random.Next(0, totalDensity);

            var density = 0.0;
            foreach (var module in modules)
            {
                // Cumulative densities give each type a slice of the draw range. With densities 2
                // and 3, draws 0 to 1 pick the first type and draws 2 to 4 pick the second.
                if (chance < module.Density + density)
                {
                    return module;
                }

                density += module.Density;
            }

            // Reached when the draw falls past every cumulative slice, which can happen when
            // densities are fractional.
            return modules.FirstOrDefault();
        }
    }
}
