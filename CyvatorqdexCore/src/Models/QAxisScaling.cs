namespace Cyvator.qdex.Core.Models {
  public enum QAxisScaling {
    /// <summary>
    /// None is member zero and so the value of an unset field.
    /// </summary>
    None,
    /// <summary>
    /// Like Fixed, takes the ranges it is given (QModelAxis.SetRange) and is not rescaled from the data.
    /// </summary>
    Automatic,
    Fixed,
    Scope,
    StripChart,
    GrowOnly,
    GrowAndShrink,
    LockAspectRatio,

  }

}
