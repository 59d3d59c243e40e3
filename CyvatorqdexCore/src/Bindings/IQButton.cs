namespace Cyvator.qdex.Core.Bindings
{
    /// <summary>
    /// A binding to a clickable button. The button shows its text, its image or both, and the alternate text stands in
    /// for the image when it can't be displayed.
    /// </summary>
    public interface IQButton : IQBindable, IQStylish, IQConcurrent, IQClick, IQSimpleText, IQImageSource
    {
    }
}
