using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Cyvator.qdex.Core.Utilities
{
    /// <summary>
    /// Finds the application's assemblies and the resources embedded in them by assembly name, as
    /// the host of a "resource://" address names them (e.g. "qdex.Core", "qdex.Play.Core").
    /// </summary>
    public static class QAssembly
    {
        /// <summary>
        /// Every assembly loaded in the application.
        /// </summary>
        public static IEnumerable<Assembly> AllAssemblies
        {
            get
            {
                return AppDomain.CurrentDomain.GetAssemblies();
            }
        }

        /// <summary>
        /// The names of the resources embedded in the named assembly, or none if it cannot be found.
        /// </summary>
        /// <param name="assemblyName">The simple name of the assembly.</param>
        /// <param name="ignoreCase">True to match the assembly name regardless of case.</param>
        public static IEnumerable<string> GetResourceNames(string assemblyName, bool ignoreCase)
        {
            var assembly = FindAssembly(assemblyName, ignoreCase);
            return assembly == null ? new string[0] : assembly.GetManifestResourceNames();
        }

        /// <summary>
        /// Reads an embedded resource of the named assembly as text.
        /// </summary>
        /// <param name="assemblyName">The simple name of the assembly.</param>
        /// <param name="resourceName">The manifest name of the resource.</param>
        /// <param name="ignoreCase">True to match the assembly and resource names regardless of case.</param>
        /// <returns>The text, or null if the assembly or the resource cannot be found.</returns>
        public static async Task<string> GetResourceStringAsync(string assemblyName, string resourceName, bool ignoreCase)
        {
            var assembly = FindAssembly(assemblyName, ignoreCase);
            if (assembly == null)
            {
                return null;
            }

            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var name = assembly.GetManifestResourceNames().FirstOrDefault(n => string.Equals(n, resourceName, comparison));
            if (name == null)
            {
                return null;
            }

            using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
            {
                return await reader.ReadToEndAsync();
            }
        }

        /// <summary>
        /// Finds a loaded assembly by its simple name, and loads it if it is not loaded yet.
        /// </summary>
        private static Assembly FindAssembly(string assemblyName, bool ignoreCase)
        {
            var comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            var assembly = AllAssemblies.FirstOrDefault(a => string.Equals(a.GetName().Name, assemblyName, comparison));
            if (assembly == null)
            {
                try
                {
                    assembly = Assembly.Load(new AssemblyName(assemblyName));
                }
                catch (IOException)
                {
                    // Not part of the application.
                }
            }
            return assembly;
        }
    }
}
