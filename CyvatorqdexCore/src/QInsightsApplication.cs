/*
 * Lists the two insights application targets, development and production.
 */
namespace Cyvator.qdex.Core
{
    public enum QInsightsApplication
    {
        Development,
        Production
    }
}
