/*
 * Declares a single call that writes a parameter into the workspace.
 */
namespace Cyvator.qdex.Core.Models {
  public interface IQRateTransitionSinkParameter {
    void WriteParameterToWorkspace();
  }
}
