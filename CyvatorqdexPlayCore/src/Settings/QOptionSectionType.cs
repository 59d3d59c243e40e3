/*
 * Names the sections that settings option rows are grouped under.
 */
namespace Cyvator.qdex.Play.Core.Settings
{
    public enum QOptionSectionType
    {
        Account,
        EmailPreferences,
        Privacy,
        Debug
    }
}
