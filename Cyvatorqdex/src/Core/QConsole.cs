using System;
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Core
{
    /// <summary>
    /// This is an implementation of IQConsole that wraps System.Console
    /// </summary>
    public class QConsole : IQConsole
    {
        /// <summary>
        /// Passes the value straight to System.Console; null writes an empty line.
        /// </summary>
        public void WriteLine(object value)
        {
            Console.WriteLine(value);
        }
    }
}
