using System.Threading;

namespace Cyvator.qdex.Core.Style
{
    /// <summary>
    /// One style value held by a <see cref="QStyleSet"/>, with the flag that hides it from the
    /// style sets below its owner.
    /// </summary>
    public class QStyle
    {
        /// <summary>
        /// The last key handed out by <see cref="NewKey"/>. The first new key is
        /// <see cref="QStyleKey.UserDefined"/> itself.
        /// </summary>
        private static int lastKey = (int)QStyleKey.UserDefined - 1;

        /// <summary>
        /// The value of the style.
        /// </summary>
        public readonly object Value;

        /// <summary>
        /// True if only the owning set sees the value; child sets skip it.
        /// </summary>
        public readonly bool NonCascading;

        /// <summary>
        /// Creates a style entry.
        /// </summary>
        /// <param name="value">The value of the style.</param>
        /// <param name="nonCascading">Flag indicating whether the style is hidden from child style sets</param>
        public QStyle(object value, bool nonCascading)
        {
            Value = value;
            NonCascading = nonCascading;
        }

        /// <summary>
        /// Allocates a style key that no other call has returned, from
        /// <see cref="QStyleKey.UserDefined"/> upwards. Safe to call from several threads.
        /// </summary>
        /// <returns>A fresh user-defined style key.</returns>
        public static QStyleKey NewKey()
        {
            return (QStyleKey)(uint)Interlocked.Increment(ref lastKey);
        }
    }
}
