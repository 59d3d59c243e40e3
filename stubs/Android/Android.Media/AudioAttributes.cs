// Stands in for Android.Media.AudioAttributes of Xamarin's Mono.Android (android.media.AudioAttributes):
// what a sound is (its content type) and what it is for (its usage), made with its Builder.
using Android.Runtime;

namespace Android.Media
{
    [Register("android/media/AudioAttributes", DoNotGenerateAcw = true)]
    public sealed class AudioAttributes : Java.Lang.Object
    {
        readonly AudioContentType contentType;
        readonly AudioUsageKind usage;

        AudioAttributes(AudioContentType contentType, AudioUsageKind usage)
        {
            this.contentType = contentType;
            this.usage = usage;
        }

        [Register("android/media/AudioAttributes$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            AudioContentType contentType;
            AudioUsageKind usage;

            public Builder()
            {
            }

            public Builder SetContentType(AudioContentType contentType)
            {
                this.contentType = contentType;
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                this.usage = usage;
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes(contentType, usage);
            }
        }
    }
}
