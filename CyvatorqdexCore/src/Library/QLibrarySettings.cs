/*
 * Gives library layout sizes that are larger on tablets: cover width 75 or 50 and cell padding 10
 * or 5. A null device gets the smaller values.
 */
using Cyvator.qdex.Core.Files;

namespace Cyvator.qdex.Core.Library
{
    public static class QLibrarySettings
    {
        public static int DefaultCoverImageWidth
        {
            get 
            {
                if (QContext.Device != null && QContext.Device.IsTablet)
                {
                    return 75;
                }
                return 50;
            }
        }

        public static int DefaultAccessLevelImageWidth
        {
            // The cast truncates, so a cover width of 75 gives 22 and a cover width of 50 gives
            // 15.
            get { return (int)(DefaultCoverImageWidth * 0.3f); }
        }

        public static int DefaultCellPadding
        {
            get
            {
                if (QContext.Device != null && QContext.Device.IsTablet)
                {
                    return 10;
                }
                return 5;
            }
        }
    }
}
