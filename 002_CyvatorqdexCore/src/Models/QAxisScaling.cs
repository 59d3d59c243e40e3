namespace Cyvator.qdex.Core.Models {
  public enum QAxisScaling {
    /// <summary>
    /// None is member zero and so the value of an unset field.
    /// </summary>
    None,
    Fixed,
    Scope,
    StripChart,
    GrowOnly,
    GrowAndShrink,
    LockAspectRatio,

  }

}
