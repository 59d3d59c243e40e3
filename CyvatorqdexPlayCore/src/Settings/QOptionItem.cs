/*
 * Plain data holder for one settings entry: a type tag that identifies the option, a display title
 * and an optional button title.
 */
using Newtonsoft.Json;

namespace Cyvator.qdex.Play.Core.Settings
{
    public class QOptionItem
    {
        public QOptionItemType Type
        {
            get;
            set;
        }
        public string Title
        {
            get;
            set;
        }
        public string ButtonTitle
        {
            get;
            set;
        }
    }
}
