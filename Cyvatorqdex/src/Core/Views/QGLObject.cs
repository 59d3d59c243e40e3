namespace Cyvator.qdex.Core.Views
{
  /// <summary>
  /// Describes a generic OpenGL object.
  /// </summary>
  public abstract class QGLObject : QGLBase
  {
    #region Constants (1) 

    /// <summary>
    /// Marks an object with no GL handle yet or one already released.
    /// </summary>
    protected const int INVALID_OBJECT_ID = -1;

    #endregion Constants

    #region Fields (1) 

    // this is the OpenGL identifier for the object
    protected int id;

    #endregion Fields

    #region Constructors (1) 

    protected QGLObject()
    {
      id = INVALID_OBJECT_ID;
    }
    /// <summary>
    /// Finalizer passes false, so id is not reset there; GL calls from the finalizer thread run
    /// without a current context.
    /// </summary>
    ~QGLObject()
    {
      Dispose(false);
    }
    #endregion Constructors

    #region Properties (1) 

    /// <summary>
    /// This property returns the OpenGL identifier for the object.
    /// </summary>
    public int ID
    {
      get { return id; }
    }

    #endregion Properties

    #region Methods (1) 

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Reset only on explicit disposal, so ID no longer refers to a freed handle.
        id = INVALID_OBJECT_ID;
      }
    }

    #endregion Methods
  }
}
