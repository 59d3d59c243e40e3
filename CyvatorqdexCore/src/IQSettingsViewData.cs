/*
 * Declares two flags for whether settings show the About and Account sections.
 */
using Cyvator.qdex.Core.Library;

namespace Cyvator.qdex.Core
{
    public interface IQSettingsViewData
    {
        bool ShouldShowAbout { get; }
        bool ShouldShowAccount { get; }
    }
}
