/*
 * Holds time unit constants in seconds and in milliseconds; for example, Hour is 3600 and HourMs
 * is 3,600,000, both well within int range.
 */
namespace Cyvator.qdex.Core
{
    public static class QTimeConstants
    {
        public const int Second = 1;
        public const int Minute = 60 * Second;
        public const int Hour = 60 * Minute;
        public const int SecondMs = 1000;
        public const int MinuteMs = 60 * SecondMs;
        public const int HourMs = 60 * MinuteMs;
    }
}
