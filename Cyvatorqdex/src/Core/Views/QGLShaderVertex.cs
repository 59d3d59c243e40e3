using OpenTK.Graphics.ES20;

namespace Cyvator.qdex.Core.Views
{
  /// <summary>
  /// Vertex stage shader; QGLProgram compiles it before the fragment shader, and no GL call happens
  /// until then.
  /// </summary>
  internal class QGLShaderVertex : QGLShader
  {
    #region Constructors (1) 

    /// <summary>
    /// Initializes a new instance of the <see cref="QGLShaderVertex"/> class.
    /// </summary>
    /// <param name="glsl">Vertex shader source</param>
    public QGLShaderVertex(string glsl)
      : base(glsl, ShaderType.VertexShader)
    {
    }

    #endregion Constructors 
  }
}
