using System;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Linq;

namespace Cyvator.qdex.Core.Parser
{
    /// <summary>
    /// The class provides the ability to resolve external XML resources (such as entities, document type definitions (DTDs), or schemas).
    /// </summary>
    public class QXmlResolver : XmlUrlResolver
    {
        #region Methods

        /// <summary>
        /// Maps a URI to an object containing the actual resource.
        /// </summary>
        /// <param name="absoluteUri">The URI returned from ResolveUri or the base URI if no relative URI value is passed to ResolveUri.</param>
        /// <param name="role">The current implementation uses the role argument to specify the Internet Media Type (also called the MIME type) of the remote resource. This is only used when resolving HTTP requests.</param>
        /// <param name="ofObjectToReturn">The type of object to return. For resource URIs a <see cref="System.IO.Stream"/> or the containing <see cref="Assembly"/> is returned.</param>
        /// <returns>A System.IO.Stream object, the assembly holding the resource, or null if an unsupported type is specified.</returns>
        public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
        {
            // argument checks
            if (absoluteUri == null) throw new ArgumentNullException(nameof(absoluteUri));

            // check to see if this is a qdex resource
            if (absoluteUri.Scheme == "resource" && 
                (ofObjectToReturn == null || ofObjectToReturn == typeof(System.IO.Stream) || ofObjectToReturn == typeof(Assembly)))
            {
                // the assemblies known to the application
                Assembly[] assemblies = QAppResources.Assemblies;

                // convert the URL into a resource name
                // (the absolute path without its leading slash, with slashes replaced by dots)
                string resourceName = absoluteUri.AbsolutePath.Substring(1).Replace('/', '.');

                // The assembly is tracked next to the stream so that it can be returned when the
                // caller asks for the Assembly.
                Assembly assembly = null;
                Stream resourceStream = null;
                // A named host is only tried first; if that assembly lacks the resource, the
                // search goes on to the entry assembly and then to all assemblies.
                if (!string.IsNullOrWhiteSpace(absoluteUri.Host))
                {
                    // the host names the assembly that holds the resource, case insensitive
                    assembly = assemblies.SingleOrDefault(a => a.GetName().Name.Equals(absoluteUri.Host, StringComparison.OrdinalIgnoreCase));
                    // A host that matches no assembly throws right away instead of falling back.
                    // If more than one assembly matches it, SingleOrDefault throws
                    // InvalidOperationException.
                    if (assembly == null) throw new FileNotFoundException(string.Format(CoreResources.AssemblyNotFound, absoluteUri.Host));
                    resourceStream = assembly.GetManifestResourceStream(resourceName);
                }

                if (resourceStream == null)
                {
                    // look in the current entry assembly, if there is one
                    assembly = Assembly.GetEntryAssembly();
                    if (assembly != null)
                    {
                        resourceStream = assembly.GetManifestResourceStream(resourceName);
                    }
                }

                if (resourceStream == null)
                {
                    //look through all the assemblies
                    foreach (var assms in assemblies)
                    {
                        // An assembly that cannot serve resources is skipped so the search can go
                        // on to the rest.
                        try
                        {
                            resourceStream = assms.GetManifestResourceStream(resourceName);
                        }
                        catch (Exception)
                        {
                        }

                        if (resourceStream != null)
                        {
                            assembly = assms;
                            break;
                        }
                    }
                }

                if (resourceStream == null)
                    throw new FileNotFoundException(string.Format(CoreResources.ResourceNotFound, absoluteUri.AbsolutePath), absoluteUri.ToString());

                // A null requested type counts as a Stream request, as in XmlUrlResolver.
                if (ofObjectToReturn == null || ofObjectToReturn == typeof(System.IO.Stream))
                    return resourceStream;

                // the caller asked for the assembly holding the resource
                resourceStream.Dispose();
                return assembly;
            }
            // Every other scheme, and "resource:" with any other requested type, falls through to
            // the standard file and HTTP handling.
            return base.GetEntity(absoluteUri, role, ofObjectToReturn);
        }

        #endregion
    }
}
