/*
 * Names the two axis dimensions, X and Y.
 */
namespace Cyvator.qdex.Core
{
    public enum QAxisDimension
    {
        X,
        Y
    }
}
