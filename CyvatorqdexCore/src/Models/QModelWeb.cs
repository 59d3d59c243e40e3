/*
 * Models an embedded web view that holds a URL, which starts as null. The setter raises
 * OnUrlChanged through DoPropertyEvent only when the value changes and a handler is attached, and
 * UrlChanged routes incoming values through that setter. No locks are taken here.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    public class QModelWeb : QModel, IQModelWeb, IQDeepClone<QModelWeb, IQModel>
    {
        public const float DefaultAspectRatio = 0.75f;

        public QModelWeb(IQModel parent) : base(parent)
        {
            Initialize();
        }

        public QModelWeb()
        {
            Initialize();
        }

        private void Initialize()
        {
            UrlChangedAction = () => { OnUrlChanged?.Invoke(url); };
        }

        public event QValueChangedHandler<string> OnUrlChanged;

        public void UrlChanged(string url)
        {
            Url = url;
        }

        public string Url
        {
            get => url;
            set
            {
                // An equal value is ignored, so inbound UrlChanged calls that repeat the current
                // URL raise nothing.
                if (value != url)
                {
                    url = value;
                    if (OnUrlChanged != null)
                        DoPropertyEvent(UrlChangedAction, null, "Url");
                }
            }
        }

        public override IQModel DeepClone(Dictionary<IQModel, IQModel> modelMapping, IQModel parent)
        {
            QModelWeb model = new QModelWeb(parent);
            modelMapping.Add(this, model);
            model.DeepCloneMembers(modelMapping, this);
            return model;
        }

        public void DeepCloneMembers(Dictionary<IQModel, IQModel> modelMapping, QModelWeb original)
        {
            // Copies the URL field directly, before the base members, so no change event is raised
            // on the clone.
            url = original.url;
            base.DeepCloneMembers(modelMapping, original);
        }

        private string url = null;
        private Action UrlChangedAction;
    }
}
