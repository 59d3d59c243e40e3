using System.Text;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// Extension methods for the array class.
    /// </summary>
    public static class ArrayExtensions
    {
        private const string sender = nameof(ArrayExtensions);
        /// <summary>
        /// Logs the values of the inputed array.
        /// </summary>
        /// <param name="array"></param>
        public static void LogValues(this System.Array array)
        {
            // Writes a header with the runtime type name and length, then one "[index]: value"
            // line per element, as a single log entry.
            var sb = new StringBuilder();
            sb.AppendLine($"{array.GetType().Name} [Length = {array.Length}]");
            int i = 0;
            // Multidimensional arrays are walked in row-major order with one running index, so the
            // printed index is flat, not per dimension.
            var enumerator = array.GetEnumerator();

            while (enumerator.MoveNext())
            {
                sb.AppendLine($"[{i++}]: {enumerator.Current}");
            }
            QLog.Write(sender, sb.ToString(), QLogLevel.Information);
        }
    }
}
