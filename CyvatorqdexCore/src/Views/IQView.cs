/*
 * A contract for a view that wraps a disposable native view and a style reader. It loads and
 * unloads, reports NeedsUpdate ahead of UpdateNativeView, finds the view for a given bindable
 * model, and exposes a string-keyed map.
 */
using System;
using System.Collections.Generic;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Views
{
    public interface IQView : IQBindable, IQStylish, IQConcurrent, IQAnalyticsEntity
    {
        IDisposable NativeView { get; }

        Cyvator.qdex.Core.Style.IQStyleSetReader Style { get; set; }

        void ApplyStyle();

        void Load();
        void Unload();

        bool NeedsUpdate { get; }
        void UpdateNativeView();

        IQView FindView(IQBindable model);

        Dictionary<string, object> KVMap { get; }

        string ModelName { get; }
    }
}
