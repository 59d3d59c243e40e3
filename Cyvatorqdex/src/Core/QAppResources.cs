/*
 * Builds a ResourceManager from an assembly located through a URI and serves localized strings
 * from it. Initialize has to return true before GetString is used, since only it sets the manager.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Parser;
using System.Globalization;

namespace Cyvator.qdex.Core {
  public class QAppResources {
    private ResourceManager m_manager;
    private static Assembly[] m_assemblies;

    #region Properties
    /// <summary>
    /// Static list of all known assemblies, filled on first access and cached from then on.
    /// </summary>
    public static Assembly[] Assemblies {
      get {
        if (m_assemblies == null) {
          m_assemblies = QAssembly.AllAssemblies.ToArray();
        }
        return m_assemblies;
      }
    }
    #endregion

    #region Functions
    /// <summary>
    /// Any exception during resolution is swallowed and reported as false.
    /// </summary>
    public bool Initialize(Uri resourceUri) {
      var factory = new QXmlResolver();
      try {
        var resourceAssembly = (Assembly)factory.GetEntity(resourceUri, String.Empty, typeof(Assembly));
        if (resourceAssembly != null) {
          // Turns the path into a resource base name: '/My/Strings.resources' becomes
          // 'My.Strings.resources', then the 10-character '.resources' suffix is removed to leave
          // 'My.Strings'.
          var resourcePath = resourceUri.AbsolutePath.Substring(1).Replace('/', '.');
          if (resourcePath.EndsWith(".resources", StringComparison.OrdinalIgnoreCase)) {
            resourcePath = resourcePath.Remove(resourcePath.Length - 10);
          }
          m_manager = new ResourceManager(resourcePath, resourceAssembly);
          return true;
        }
      }
      catch (Exception) {
      }
      return false;
    }

    public string GetString(string name) {
      return m_manager.GetString(name);
    }

    public string GetString(string name, CultureInfo cultureInfo) {
      return m_manager.GetString(name, cultureInfo);
    }
    #endregion
  }
}
