using System;
using OpenTK.Graphics.ES20;

namespace Cyvator.qdex.Core.Views
{
  /// <summary>
  /// This class implements functionality to load and use shaders.
  /// </summary>
  internal class QGLProgram : QGLObject
  {
    private bool disposed;
    #region Properties (2) 

    /// <summary>
    /// Accessor for <see cref="QGLShaderFragment"/>.
    /// </summary>
    public QGLShader FragmentShader
    {
      get;
      private set;
    }

    /// <summary>
    /// Accessor for <see cref="QGLShaderVertex"/>.
    /// </summary>
    public QGLShader VertexShader
    {
      get;
      private set;
    }

    #endregion Properties 

    #region Constructors (1) 

    /// <summary>
    /// Only wraps the sources; nothing is sent to GL until CompileAttachLink runs.
    /// </summary>
    public QGLProgram(string vertexShaderSource, string fragmentShaderSource)
    {
      VertexShader = new QGLShaderVertex(vertexShaderSource);
      FragmentShader = new QGLShaderFragment(fragmentShaderSource);
    }

    #endregion Constructors 

    #region Update Methods (1) 

    /// <summary>
    /// Shaders are detached before being deleted so the program no longer references them; the
    /// disposed flag stops a second GL.DeleteProgram.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        if (disposing)
        {
          if (VertexShader != null)
          {
            DetachShader(VertexShader);
            VertexShader.Dispose();
            VertexShader = null;
          }
          if (FragmentShader != null)
          {
            DetachShader(FragmentShader);
            FragmentShader.Dispose();
            FragmentShader = null;
          }
          // Only when disposing explicitly, since a finalizer thread has no GL context. Also runs
          // when CompileAttachLink was never called, in which case ID is INVALID_OBJECT_ID.
          GL.DeleteProgram(ID);
        }
        disposed = true;
      }
      base.Dispose(disposing); 
    }

    #endregion Dispose Methods 

    #region Event-Handler Methods (3) 

    public event EventHandler OnCompiled;
    public event EventHandler OnAttached;
    public event EventHandler OnLinked;


    #endregion Event-Handler Methods 

    #region Method-Calling Methods (1) 

    /// <summary>
    /// Allocates a shader program resource and compiles and links the shaders to it.
    /// </summary>
    public void CompileAttachLink()
    {
      // The program handle is created first because attaching needs it; on any failure below the
      // handle stays allocated until Dispose.
      id = GL.CreateProgram();

      // Steps must stay in order compile, attach, link; each event fires only after its step
      // succeeds, and a failure throws without firing later events.
      if (!CompileShaders())
      {
        throw new QException("Failed to compile shaders.");
      }
      OnCompiled?.Invoke(this, EventArgs.Empty);

      if (!AttachShaders())
      {
        throw new QException("Failed to attach shaders.");
      }
      OnAttached?.Invoke(this, EventArgs.Empty);

      if (!Link())
      {
        throw new QException("Failed to link shaders.");
      }
      OnLinked?.Invoke(this, EventArgs.Empty);
    }
    #endregion Method-Calling Methods 

    #region Private Methods (6) 

    /// <summary>
    /// Compiles this instance.
    /// </summary>
    /// <returns></returns>
    private bool CompileShaders()
    {
      // Short-circuits, so the fragment shader is not compiled when the vertex shader fails.
      return VertexShader.Compile() && FragmentShader.Compile();
    }

    /// <summary>
    /// Attaches the shaders.
    /// </summary>
    /// <returns>
    /// True on success
    /// </returns>
    private bool AttachShaders()
    {
      // Always reports success; attachment errors are not checked here.
      AttachShader(VertexShader);
      AttachShader(FragmentShader);

      return true;
    }

    /// <summary>
    /// Attaches the shader to this program.
    /// </summary>
    /// <param name="shader">The shader to attach to the program.</param>
    private void AttachShader(QGLShader shader)
    {
      GL.AttachShader(ID, shader.ID);
    }

    /// <summary>
    /// Detaches the shader.
    /// </summary>
    /// <param name="shader">The shader.</param>
    private void DetachShader(QGLShader shader)
    {
      GL.DetachShader(ID, shader.ID);
    }

    /// <summary>
    /// Links this program.
    /// </summary>
    /// <returns></returns>
    private bool Link()
    {
      var linkStatus = 0;
      var infoLogLength = 0;

      GL.LinkProgram(ID);

      // The log length is read but not used; only LinkStatus decides the result.
      GL.GetProgram(ID, ProgramParameter.InfoLogLength, out infoLogLength);
      GL.GetProgram(ID, ProgramParameter.LinkStatus, out linkStatus);

      return linkStatus!=0;
    }

    #endregion Private Methods 
  }
}
