/*
 * Declares the UpdateHandler callback, which receives a time value as a double.
 */
namespace Cyvator.qdex.Core.Models {

  public delegate void UpdateHandler(double time);

}
