/*
 * Lists client types with explicit values; None is -1, so Native starts at 0.
 */
namespace Cyvator.qdex.Core
{
    public enum QClientType
    {
        None = -1,
        Native = 0,
        Test = 1,
        Create = 2,
        Monitor = 3,
        Virtual = 4
    }
}
