/*
 * Base for GL wrappers: Dispose() runs the virtual Dispose(true), which subclasses override to
 * release resources.
 */
using System;
using System.Diagnostics;
using OpenTK.Graphics.ES20;

namespace Cyvator.qdex.Core.Views
{
  public abstract class QGLBase : IDisposable
  {
    #region Methods (1) 

    /// <summary>
    /// Debugs the open gl error.
    /// </summary>
    [Conditional("DEBUG")]
    protected void DebugOpenGLError()
    {
      // Calls are dropped from builds without the DEBUG symbol.
      GL.GetError();
    }

    #endregion Methods 

    #region IDisposable Members 

    public void Dispose()
    {
      Dispose(true);
      // Keeps a finalizer from running Dispose(false) again.
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
    }

    #endregion
  }
}
