#region

using Unity.Resolution;
using System;
using System.Linq;
using System.Reflection;

using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Bindings;
using Unity;
using Cyvator.qdex.Core.Models;

#endregion

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    ///     Creates views for models and binds their properties and events.
    /// </summary>
    public static class QViewFactory
    {
        #region Static data and Constructor

        private static string sender = "QViewFactory";
        #endregion

        #region Public Methods

        /// <summary>
        ///     Creates a <see cref="IQView" /> that represents the given <see cref="IQModel" />
        /// </summary>
        /// <returns>The <see cref="IQView" />.</returns>
        /// <param name="model">Model.</param>
        public static T CreateView<T>(IQModel model)
            where T : IQView
        {
            // The cast throws if the registered view type does not implement T.
            return (T)CreateView(model);
        }

        /// <summary>
        ///     Creates a <see cref="IQView" /> that represents the given <see cref="IQModel" />
        /// </summary>
        /// <returns>The <see cref="IQView" />.</returns>
        /// <param name="model">Model.</param>
        public static IQView CreateView(IQModel model)
        {
            var modelType = model.GetType();
            // A model type with no registered view produces null. Callers such as the group loop
            // below skip null children.
            if (QBindingInfo.ModelsToViews.TryGetValue(modelType, out Type viewType))
            {
                IQView view;
                try
                {
                    // The override matches by parameter name. The view's constructor parameter
                    // must therefore be named "model" for the model to be injected.
                    view = (IQView)QContext.Container.Resolve(viewType, new ParameterOverride("model", model));
                }
                catch (ResolutionFailedException e)
                {
                    throw new QException($"Could not resolve the type {viewType}. Ensure that the type is registered in the platform specific application.", e, QExceptionSeverity.Error);
                }
                // Style is copied before any binding, so property setters and handlers already see
                // it.
                view.Style = model.Style;

                if (QBindingInfo.ModelsToBindings.TryGetValue(modelType, out Type bindingType))
                {
                    QBindingType bindingTable = QBindingInfo.BindableTable[bindingType];

                    // Tell the view to set its properties.
                    for (int i = 0; i < bindingTable.Properties.Count; i++)
                    {
                        PropertyInfo propInfo = bindingTable.Properties[i];
                        propInfo.SetValue(view, propInfo.GetValue(model));
                    }

                    // Create view events
                    for (int i = 0; i < bindingTable.ViewEvents.Count; i++)
                    {
                        EventInfo viewEvent = bindingTable.ViewEvents[i].Item1;
                        // View events are bound to methods on the model, so the model reacts to
                        // user input coming from the view.
                        Delegate test = bindingTable.ViewEvents[i].Item2.CreateDelegate(viewEvent.EventHandlerType, model);
                        viewEvent.AddEventHandler(view, test);
                    }

                    // Create model events
                    for (int i = 0; i < bindingTable.ModelEvents.Count; i++)
                    {
                        EventInfo modelEvent = bindingTable.ModelEvents[i].Item1;
                        // Model events are bound to methods on the view. This is the direction
                        // that UnbindView later removes.
                        Delegate test = bindingTable.ModelEvents[i].Item2.CreateDelegate(modelEvent.EventHandlerType, view);
                        modelEvent.AddEventHandler(model, test);
                    }
                }

                // Now handle the view group case
                if (model is IQModelGroup)
                {
                    if(view is IQViewGroup)
                    {
                        var modelGroup = (IQModelGroup)model;
                        var viewGroup = (IQViewGroup)view;
                        // A group whose Children is null simply gets no child views.
                        if (modelGroup.Children != null)
                        {
                            foreach (var child in modelGroup.Children)
                            {
                                // This recurses for nested groups, so a whole model tree is built
                                // in one call.
                                var childView = CreateView(child);
                                if (childView != null)
                                {
                                    viewGroup.AddChild(childView);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The view is still returned, but without children.
                        QLog.Write(sender, $"Warning, an {nameof(IQModelGroup)} ({model}) resolved to a view which is not a {nameof(IQViewGroup)} ({view}). Children models' views not created!", QLogLevel.Warning);
                    }
                }

                return view;
            }
            return null;
        }

        /// <summary>
        /// Removes the bindings between a view and the model it is connected to.
        /// Event handlers on the view are detached from the events of the model.
        /// </summary>
        /// <param name="view">The view.</param>
        /// <param name="model">The model the view is bound to.</param>
        public static void UnbindView(IQView view, IQBindable model)
        {
            // Only the model-to-view handlers are removed. Delegates built from the same method
            // and target compare equal, so a freshly created delegate removes the one added in
            // CreateView.
            Type modelType = model.GetType();
            if (QBindingInfo.ModelsToViews.TryGetValue(modelType, out Type viewType) && QBindingInfo.ModelsToBindings.TryGetValue(modelType, out Type bindingType))
            {
                QBindingType bindingTable = QBindingInfo.BindableTable[bindingType];

                // Remove model events
                for (int i = 0; i < bindingTable.ModelEvents.Count; i++)
                {
                    EventInfo modelEvent = bindingTable.ModelEvents[i].Item1;
                    Delegate test = bindingTable.ModelEvents[i].Item2.CreateDelegate(modelEvent.EventHandlerType, view);
                    modelEvent.RemoveEventHandler(model, test);
                }
            }
        }

        #endregion Public Methods
    }
}
