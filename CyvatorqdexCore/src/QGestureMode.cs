/*
 * Lists gesture modes: disabled, enabled or custom.
 */
namespace Cyvator.qdex.Core
{
    public enum QGestureMode
    {
        Disabled,
        Enabled,
        Custom
    }
}
