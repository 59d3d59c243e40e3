using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Models
{
    /// <summary>
    /// Instances of this interface are <see cref="IQModelText"/> instances that are mutable by scripts.
    /// </summary>
    /// <example>
    /// This sample demonstrates a model that can have its <see cref="Text"/> value changed through
    /// Cyvator.qdex.Core.Scripting.QScriptEngine.
    /// <code language="qdx">
    /// &lt;qdx model="IQModelMutableText"&gt;
    ///     This text will be changed by a script via the QScriptEngine.
    ///     &lt;script&gt;
    ///         this.Value = "Running " + this.Value;
    ///     &lt;/script&gt;
    /// &lt;/qdx&gt;
    /// </code>
    /// </example>
    public interface IQModelMutableText
    {
        /// <summary>
        /// Marked scriptable so a script can assign the text while the document runs.
        /// </summary>
        [QScriptable]
        string Text { get; set; }
    }
}
