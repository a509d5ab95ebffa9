using System.IO;
using System.Linq;
using System.Reflection;

namespace QuabeVik.Core.Helpers
{
    public static class ResourceLoader
    {
        /// <summary>
        /// Opens the one embedded resource of this assembly whose name ends with the given name.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(string resourceName)
        {
            var assembly = typeof(ResourceLoader).GetTypeInfo().Assembly;
            var name = assembly.GetManifestResourceNames().Single(x => x.EndsWith(resourceName));
            return assembly.GetManifestResourceStream(name);
        }
    }
}
