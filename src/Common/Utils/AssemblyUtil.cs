using System.IO;
using System.Reflection;

namespace RalveZo.Common.Utils
{
    public static class AssemblyUtil
    {
        /// <summary>
        /// Writes the named embedded resource of the assembly to a file in the temporary folder and returns its path.
        /// </summary>
        public static string DownloadTemporaryResourceFromDLL(Assembly assembly, string resourceName)
        {
            var path = Path.Combine(Path.GetTempPath(), resourceName);
            using (var stream = assembly.GetManifestResourceStream(resourceName)
                                ?? throw new FileNotFoundException("Embedded resource not found: " + resourceName))
            using (var file = File.Create(path))
            {
                stream.CopyTo(file);
            }
            return path;
        }
    }
}
