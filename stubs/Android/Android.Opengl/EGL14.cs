// Stands in for Android.Opengl.EGL14 and its handle types of Xamarin's Mono.Android (android.opengl.EGL14,
// EGLDisplay, EGLConfig, EGLContext, EGLSurface): the EGL 1.4 calls that connect OpenGL ES to a window,
// with EGL's constants. It keeps EGL's state: whether the display is initialised, the current context
// and surfaces of each thread, and each thread's last error. This machine has no GPU: the display offers
// no frame buffer configuration, so choosing one finds none (as on a device without OpenGL ES 2), and
// without a configuration no surface or context can be made.
using System.Threading;
using Android.Runtime;

namespace Android.Opengl
{
    [Register("android/opengl/EGL14", DoNotGenerateAcw = true)]
    public class EGL14 : Java.Lang.Object
    {
        public const int EglSuccess = 0x3000;
        const int EglNotInitialized = 0x3001;
        const int EglBadConfig = 0x3005;
        const int EglBadContext = 0x3006;
        const int EglBadDisplay = 0x3008;
        const int EglBadParameter = 0x300C;
        const int EglBadSurface = 0x300D;
        public const int EglAlphaSize = 0x3021;
        public const int EglBlueSize = 0x3022;
        public const int EglGreenSize = 0x3023;
        public const int EglRedSize = 0x3024;
        public const int EglDepthSize = 0x3025;
        public const int EglStencilSize = 0x3026;
        public const int EglSamples = 0x3031;
        public const int EglNone = 0x3038;
        public const int EglRenderableType = 0x3040;
        public const int EglDraw = 0x3059;
        const int EglRead = 0x305A;
        public const int EglContextClientVersion = 0x3098;
        public const int EglOpenglEs2Bit = 0x0004;
        public const int EglDefaultDisplay = 0;

        static readonly EGLDisplay defaultDisplay = new EGLDisplay();
        static readonly EGLDisplay noDisplay = new EGLDisplay();
        static readonly EGLContext noContext = new EGLContext();
        static readonly EGLSurface noSurface = new EGLSurface();
        static readonly ThreadLocal<int> lastError = new ThreadLocal<int>(() => EglSuccess);
        static readonly ThreadLocal<EGLContext> currentContext = new ThreadLocal<EGLContext>(() => noContext);
        static readonly ThreadLocal<EGLSurface> currentDraw = new ThreadLocal<EGLSurface>(() => noSurface);
        static readonly ThreadLocal<EGLSurface> currentRead = new ThreadLocal<EGLSurface>(() => noSurface);
        static int initialized;

        public static EGLDisplay EglNoDisplay
        {
            get { return noDisplay; }
        }

        public static EGLContext EglNoContext
        {
            get { return noContext; }
        }

        public static EGLSurface EglNoSurface
        {
            get { return noSurface; }
        }

        /// <summary>
        /// The error of the last EGL call on this thread; reading it resets it to EGL_SUCCESS.
        /// </summary>
        public static int EglGetError()
        {
            int error = lastError.Value;
            lastError.Value = EglSuccess;
            return error;
        }

        public static EGLDisplay EglGetDisplay(int displayId)
        {
            lastError.Value = EglSuccess;
            return displayId == EglDefaultDisplay ? defaultDisplay : noDisplay;
        }

        /// <summary>
        /// Initialises the display; gives EGL's version, 1.4.
        /// </summary>
        public static bool EglInitialize(EGLDisplay dpy, int[] major, int majorOffset, int[] minor, int minorOffset)
        {
            if (dpy != defaultDisplay)
            {
                return Fail(EglBadDisplay);
            }
            Interlocked.Exchange(ref initialized, 1);
            major[majorOffset] = 1;
            minor[minorOffset] = 4;
            return Succeed();
        }

        /// <summary>
        /// Finds the configurations that meet attribList (ended by EGL_NONE): none, as the display
        /// has none.
        /// </summary>
        public static bool EglChooseConfig(EGLDisplay dpy, int[] attribList, int attribListOffset, EGLConfig[] configs, int configsOffset, int configSize, int[] numConfig, int numConfigOffset)
        {
            if (!IsInitialized(dpy))
            {
                return false;
            }
            if (attribList == null || numConfig == null)
            {
                return Fail(EglBadParameter);
            }
            numConfig[numConfigOffset] = 0;
            return Succeed();
        }

        /// <summary>
        /// A window surface needs a configuration of the display, and it has none.
        /// </summary>
        public static EGLSurface EglCreateWindowSurface(EGLDisplay dpy, EGLConfig config, Java.Lang.Object win, int[] attribList, int offset)
        {
            if (IsInitialized(dpy))
            {
                Fail(EglBadConfig);
            }
            return noSurface;
        }

        /// <summary>
        /// A context needs a configuration of the display, and it has none.
        /// </summary>
        public static EGLContext EglCreateContext(EGLDisplay dpy, EGLConfig config, EGLContext shareContext, int[] attribList, int offset)
        {
            if (IsInitialized(dpy))
            {
                Fail(EglBadConfig);
            }
            return noContext;
        }

        public static bool EglDestroyContext(EGLDisplay dpy, EGLContext ctx)
        {
            return IsInitialized(dpy) && Fail(EglBadContext);
        }

        public static bool EglDestroySurface(EGLDisplay dpy, EGLSurface surface)
        {
            return IsInitialized(dpy) && Fail(EglBadSurface);
        }

        /// <summary>
        /// Releases this thread's current context (EGL_NO_CONTEXT with EGL_NO_SURFACE); any other
        /// context is not one of this display.
        /// </summary>
        public static bool EglMakeCurrent(EGLDisplay dpy, EGLSurface draw, EGLSurface read, EGLContext ctx)
        {
            if (!IsInitialized(dpy))
            {
                return false;
            }
            if (ctx != noContext)
            {
                return Fail(EglBadContext);
            }
            if (draw != noSurface || read != noSurface)
            {
                return Fail(EglBadSurface);
            }
            currentContext.Value = noContext;
            currentDraw.Value = noSurface;
            currentRead.Value = noSurface;
            return Succeed();
        }

        public static EGLContext EglGetCurrentContext()
        {
            return currentContext.Value;
        }

        public static EGLSurface EglGetCurrentSurface(int readdraw)
        {
            switch (readdraw)
            {
                case EglDraw:
                    return currentDraw.Value;
                case EglRead:
                    return currentRead.Value;
                default:
                    Fail(EglBadParameter);
                    return noSurface;
            }
        }

        public static bool EglSwapBuffers(EGLDisplay dpy, EGLSurface surface)
        {
            return IsInitialized(dpy) && Fail(EglBadSurface);
        }

        static bool IsInitialized(EGLDisplay dpy)
        {
            if (dpy != defaultDisplay)
            {
                return Fail(EglBadDisplay);
            }
            if (Volatile.Read(ref initialized) == 0)
            {
                return Fail(EglNotInitialized);
            }
            return true;
        }

        static bool Fail(int error)
        {
            lastError.Value = error;
            return false;
        }

        static bool Succeed()
        {
            lastError.Value = EglSuccess;
            return true;
        }
    }

    [Register("android/opengl/EGLDisplay", DoNotGenerateAcw = true)]
    public class EGLDisplay : Java.Lang.Object
    {
        internal EGLDisplay()
        {
        }
    }

    [Register("android/opengl/EGLConfig", DoNotGenerateAcw = true)]
    public class EGLConfig : Java.Lang.Object
    {
        EGLConfig()
        {
        }
    }

    [Register("android/opengl/EGLContext", DoNotGenerateAcw = true)]
    public class EGLContext : Java.Lang.Object
    {
        internal EGLContext()
        {
        }
    }

    [Register("android/opengl/EGLSurface", DoNotGenerateAcw = true)]
    public class EGLSurface : Java.Lang.Object
    {
        internal EGLSurface()
        {
        }
    }
}
