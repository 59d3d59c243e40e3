/*
 * Holds a layout orientation enum, nested in a static class, with the values vertical, horizontal
 * and auto.
 */
namespace Cyvator.qdex.Core
{
    public static class QLayout
    {
        public enum Orientation
        {
            Vertical,
            Horizontal,
            Auto
        }
    }
}
