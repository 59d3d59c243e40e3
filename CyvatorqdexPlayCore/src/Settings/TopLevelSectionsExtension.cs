/*
 * Maps each top-level section kind to its display title, drawing all text from resource strings;
 * an unrecognized value gives an empty string.
 */
using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Core.Settings
{
    public static class TopLevelSectionsExtension
    {
        public static string GetDescription(this QTopLevelSettingsOptionSection section)
        {
            switch (section)
            {
                case QTopLevelSettingsOptionSection.Account:
                    // The account title joins the library title and the account section text with
                    // one space.
                    return $"{CoreResources.LibraryTitle} {CoreResources.AccountSection}";
                case QTopLevelSettingsOptionSection.Defaults:
                    return CoreResources.DefaultSection;
                case QTopLevelSettingsOptionSection.Hidden:
                    return CoreResources.HiddenSection;
                default:
                    return string.Empty;
            }
        }
    }
}
