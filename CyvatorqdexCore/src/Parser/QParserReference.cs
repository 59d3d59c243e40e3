/*
 * Records a by-name link from one model to another, to be resolved after parsing.
 * QPaginatorDefault gathers these from cloned headers and footers and calls Apply on each one in
 * EndDocument. Each subclass writes the resolved model into a different property of its system
 * model.
 */
using Cyvator.qdex.Core.Utilities;
using Cyvator.qdex.Core.Models;
using System.Collections.Generic;

namespace Cyvator.qdex.Core.Parser
{
    public abstract class QParserReference
    {
        protected readonly QSourceContext context;
        protected readonly IQModel model;

        public abstract void Apply();
        /// <summary>
        /// Copies the reference onto the clone of its model, looked up in modelMapping; the context
        /// and name stay shared, and a model missing from the map makes the indexer throw.
        /// </summary>
        public abstract QParserReference DeepClone(Dictionary<IQModel, IQModel> modelMapping);

        public QParserReference(QSourceContext context, IQModel model)
        {
            this.context = context;
            this.model = model;
        }
    }

    public class QParserReferenceProbe : QParserReference
    {
        string target;

        public QParserReferenceProbe(QSourceContext context, QModelSystemProbe model, string target)
            : base(context, model)
        {
            this.target = target;
        }

        public override void Apply()
        {
            var m = (QModelSystemProbe)model;
            // The name is resolved relative to the probe itself, with the source context; a failed
            // lookup throws a QParserException naming the target.
            m.Target = m.GetReferencedModel(context, target);
            if (m.Target == null)
            {
                throw new QParserException(this.context, string.Format(CoreResources.UnableToResolveReference_Name, target));
            }
        }

        public override QParserReference DeepClone(Dictionary<IQModel, IQModel> modelMapping)
        {
            return new QParserReferenceProbe(context, (QModelSystemProbe)modelMapping[model], target);
        }
    }

    public class QParserReferenceSignal : QParserReference
    {
        string source;

        public QParserReferenceSignal(QSourceContext context, QModelSystemSignal model, string source)
            : base(context, model)
        {
            this.source = source;
        }

        public override void Apply()
        {
            var m = (QModelSystemSignal)model;
            // Resolves the name just as the probe does, but stores the result as the signal's
            // Source.
            m.Source = m.GetReferencedModel(context, source);
            if (m.Source == null)
            {
                throw new QParserException(this.context, string.Format(CoreResources.UnableToResolveReference_Name, source));
            }
        }

        public override QParserReference DeepClone(Dictionary<IQModel, IQModel> modelMapping)
        {
            return new QParserReferenceSignal(context, (QModelSystemSignal)modelMapping[model], source);
        }
    }
}
