/*
 * A model holding plain text that can be set only within this assembly.
 */
namespace Cyvator.qdex.Core.Models
{
    public class QModelSimpleText : QModel
    {
        public string Text { get; internal set;  }

        public QModelSimpleText(IQModel parent)
            : base(parent)
        {}
    }
}
