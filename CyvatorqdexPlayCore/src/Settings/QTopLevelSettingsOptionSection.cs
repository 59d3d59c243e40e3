/*
 * Names the top-level settings sections: account, defaults and hidden.
 */
namespace Cyvator.qdex.Play.Core.Settings
{
    public enum QTopLevelSettingsOptionSection
    {
        Account,
        Defaults,
        Hidden
    }
}
