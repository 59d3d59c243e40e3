using OpenTK.Graphics.ES20;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Core.Views
{
  /// <summary>
  /// Base for one GL shader stage; the stage type is fixed at construction by the subclass.
  /// </summary>
  internal abstract class QGLShader : QGLObject
  {
    private bool disposed;
    #region Properties (2) 

    /// <summary>
    /// Accessor for <see cref="GLSL"/>.
    /// </summary>
    public string GLSL 
    { 
        get; 
        protected set; 
    }
    private ShaderType type;

    #endregion Properties 

    #region Constructors (2) 

    /// <summary>
    /// Private so every shader must go through the constructor that also sets its type.
    /// </summary>
    private QGLShader(string glsl)
    {
      this.GLSL = glsl;
    }

    protected QGLShader(string glsl, ShaderType type)
      : this(@glsl)
    {
      this.type = type;
    }

    #endregion Constructors 

    #region Method-Calling Methods (1) 

    /// <summary>
    /// Allocates a shader program resource and compiles the shader source.
    /// </summary>
    /// <returns>
    /// Whether the operation was successful.
    /// </returns>
    public bool Compile()
    {
      // Each call creates a new shader handle, so compiling twice replaces id and leaves the
      // earlier handle allocated.
      id = GL.CreateShader(type);

      var success = 0;
      // load source and compile it
      GL.ShaderSource(ID, 1, new[]{GLSL}, new[]{GLSL.Length});
      GL.CompileShader(ID);

      GL.GetShader(ID, ShaderParameter.CompileStatus, out success);
      // A zero status means compile failure; the source is logged in the exception to help find
      // the error.
      if (success == 0)
      {
        QLog.DebugException(this, new QException(string.Format("Failed to compile shader with GLSL source:\n{0}", GLSL)));
        return false;
      }
      return true;
    }

    #endregion Method-Calling Methods 

    #region Update Methods (1) 
    protected override void Dispose(bool disposing)
    {
      if (!disposed)
      {
        // Deletes only when disposing explicitly, since a finalizer thread has no GL context; a
        // shader never compiled has ID INVALID_OBJECT_ID.
        if (disposing)
        {
          GL.DeleteShader(ID);
        }
        disposed = true;
      }
      base.Dispose(disposing); 
    }

    #endregion Dispose Methods 
  }
}
