using OpenTK.Graphics.ES20;

namespace Cyvator.qdex.Core.Views
{
  /// <summary>
  /// Fragment stage shader; compiling is left to QGLShader.Compile, so construction makes no GL
  /// calls.
  /// </summary>
  internal class QGLShaderFragment : QGLShader
  {
    #region Constructors (1) 

    /// <summary>
    /// Creates a fragment shader from the provided source.
    /// </summary>
    /// <param name="glsl">Fragment shader source</param>
    public QGLShaderFragment(string glsl)
      : base(glsl, ShaderType.FragmentShader)
    {
    }

    #endregion Constructors 
  }
}
