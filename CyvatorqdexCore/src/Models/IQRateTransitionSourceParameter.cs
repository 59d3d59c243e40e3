/*
 * Declares a single call that reads a parameter from the workspace.
 */
namespace Cyvator.qdex.Core.Models {
  public interface IQRateTransitionSourceParameter {
    void ReadParameterFromWorkspace();
  }
}
