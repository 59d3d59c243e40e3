using Cyvator.qdex.Core.Bindings;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Video view; state changes and the end of playback reach the model through its events.
    /// </summary>
    public interface IQViewVideo : IQView, IQVideo
    {
    }
}
