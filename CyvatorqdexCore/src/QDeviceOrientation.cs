/*
 * Lists the two device orientations, landscape and portrait.
 */
namespace Cyvator.qdex.Core
{
    public enum QDeviceOrientation
    {
        Landscape,
        Portrait
    }
}
