// Stands in for the enums of Android.Media in Xamarin's Mono.Android that the app names, with Android's
// values (AudioManager.STREAM_*, AudioFormat.*, AudioTrack.MODE_*, AudioAttributes.*,
// MediaMetadataRetriever.METADATA_KEY_*, ToneGenerator.TONE_*).
namespace Android.Media
{
    /// <summary>
    /// The audio streams, each with its own volume.
    /// </summary>
    public enum Stream
    {
        Music = 3,
        Notification = 5
    }

    public enum ChannelOut
    {
        Mono = 4
    }

    public enum Encoding
    {
        Pcm16bit = 2
    }

    public enum AudioTrackMode
    {
        Stream = 1
    }

    public enum AudioContentType
    {
        Music = 2
    }

    public enum AudioUsageKind
    {
        Media = 1
    }

    public enum MetadataKey
    {
        Duration = 9
    }

    public enum Tone
    {
        PropBeep = 24
    }
}
