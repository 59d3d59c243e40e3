/*
 * Lists device rotations whose numeric values equal their angles in degrees: 0, 90, 180 and 270.
 */
namespace Cyvator.qdex.Core
{
    public enum QDeviceRotation
    {
        Rotated0 = 0,
        Rotated90 = 90,
        Rotated180 = 180,
        Rotated270 = 270
    }
}
