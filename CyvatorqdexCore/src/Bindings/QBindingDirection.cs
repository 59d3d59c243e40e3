namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// Binding direction to indicate the direction of a delegate or event.
    /// </summary>
    public enum QBindingDirection
    {
        /// <summary>
        /// Binding direction from model to view (e.g. Model.Notify(), View.OnChanged()). Read-only.
        /// </summary>
        ModelToView,

        /// <summary>
        /// Binding direction from view to model (e.g. Model.OnChanged(), View.Notify()). Write-only.
        /// </summary>
        ViewToModel,

        /// <summary>
        /// Binding direction both from view to model and model to view (e.g. Model.OnChanged(), View.OnChange() and
        /// Model.Notify(), View.Notify()). Read-write.
        /// </summary>
        TwoWay
    }
}
