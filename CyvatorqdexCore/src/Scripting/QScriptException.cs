/*
 * Builds script error exceptions whose AlertMessage starts with a location prefix taken from the
 * source context, followed by any message text. GetBaseMessage picks one of the file, line and
 * column resource formats. Each constructor first passes the context to QSourceException and then
 * sets AlertMessage. QScriptLineMap pairs a line number with its source context.
 */
using System;
using System.IO;
using Cyvator.qdex.Core.Utilities;

namespace Cyvator.qdex.Core.Scripting
{
    public class QScriptException : QSourceException
    {
        /// <summary>
        /// Format:
        /// Interpreter Error: 
        /// Filename Line#, Column#
        /// Line#, Column#
        /// Line#
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private string GetBaseMessage(QSourceContext context)
        {
            // With no context there is no location to report, so only the generic script error
            // text is used.
            if (context == null)
            {
                return CoreResources.ScriptError;
            }

            if (!String.IsNullOrWhiteSpace(context.FileName))
            {
                // Only the file name is shown, so scripts/run.q is reported as run.q.
                string fileName = Path.GetFileName(context.FileName);
                // A column of 0 is treated as unknown and is left out of the message.
                if (context.Column == 0)
                {
                    return String.Format(CoreResources.ScriptError_File_Line, fileName, context.LineNumber);
                }
                else
                {
                    return String.Format(CoreResources.ScriptError_File_Line_Column, fileName, context.LineNumber, context.Column);
                }
            }

            if (context.Column == 0)
            {
                return String.Format(CoreResources.ScriptError_Line, context.LineNumber);
            }

            return String.Format(CoreResources.ScriptError_Line_Column, context.LineNumber, context.Column);
        }

        public QScriptException(QSourceContext context) : base(context)
        {
            this.AlertMessage = this.GetBaseMessage(context);
        }

        public QScriptException(QSourceContext context, string message) : base(context, message)
        {
            // The message follows the location prefix after one space, so a null message leaves a
            // trailing space.
            this.AlertMessage = this.GetBaseMessage(context) + " " + message;
        }

        public QScriptException(QSourceContext context, string message, Exception innerException) : base(context, message, innerException)
        {
            this.AlertMessage = this.GetBaseMessage(context) + " " + message;
        }
    }

    public class QScriptLineMap
    {
        public long LineNumber;
        public QSourceContext Context;

        public QScriptLineMap(long lineNumber, QSourceContext context)
        {
            this.LineNumber = lineNumber;
            this.Context = context;
        }
    }
}
