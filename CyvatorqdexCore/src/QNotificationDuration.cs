/*
 * Lists notification durations: Short is 5, Long is 10 and Indefinite is -1.
 */
namespace Cyvator.qdex.Core
{
    public enum QNotificationDuration
    {
        Short = 5,
        Long = 10,
        Indefinite = -1
    }
}
