using System;
using System.Threading;
using System.Threading.Tasks;
using Android.Graphics;
using Android.Opengl;

using Cyvator.qdex.Core;

namespace Cyvator.qdex.Play.Droid
{
	/// <summary>
	/// Cyvator qdex plot rendering thread.
	/// </summary>
	internal class QGLRenderThread
	{
		const int DEFAULT_SLEEP_DURATION_MS = 16;
		
		/// <summary>
		/// Shared by all instances and bumped without locking, so ids only label log lines.
		/// </summary>
		static int counter = 0;
		
		int id;
		string sender { get { return String.Format ("QGLRenderer ({0})", id); } }
		
		/// <summary>
		/// Gets the initialize scene delegate.
		/// </summary>
		/// <value>The initialize scene delegate.</value>
		public Action InitializeScene { get; private set; }
		/// <summary>
		/// Gets the finalize scene delegate.
		/// </summary>
		/// <value>The finalize scene delegate.</value>
		public Action FinalizeScene { get; private set; }
		/// <summary>
		/// Gets the draw scene delegate.
		/// </summary>
		/// <value>The draw scene delegate.</value>
		public Action DrawScene { get; private set; }
		
		/// <summary>
		/// Gets the render flag so that the thread renders when multiple threads need access to the display.
		/// </summary>
		/// <value>The render flag.</value>
		public SemaphoreSlim RenderFlag { get; private set; }
		
		volatile bool finished;
		
		SurfaceTexture surfaceTexture;
		EGLDisplay display;
		EGLConfig config;
		EGLContext context;
		EGLSurface surface;
		CancellationTokenSource tokenSource;
		Task task;
		
		/// <summary>
		/// Static so that every render thread in the process serializes its EGL setup and frame
		/// drawing against the others.
		/// </summary>
		static readonly object sync = new object ();
		static int[] eglConfigSpec = new int[]
		{
			EGL14.EglRenderableType,	EGL14.EglOpenglEs2Bit,
			EGL14.EglRedSize,			8,
			EGL14.EglGreenSize,			8,
			EGL14.EglBlueSize,			8,
			EGL14.EglAlphaSize,			8,
			EGL14.EglDepthSize,			0,
			EGL14.EglStencilSize,		0,
			EGL14.EglSamples,			4,
			EGL14.EglNone
		};
		
		static int[] contextAttribList = new int[]
		{
			EGL14.EglContextClientVersion, 2,
			EGL14.EglNone
		};
		
		static int[] surfaceAttribList = new int[]
		{
			EGL14.EglNone
		};
		
		/// <summary>
		/// Initializes a new instance of the <see cref="QGLRenderThread"/> class.
		/// </summary>
		/// <param name="surfaceTexture">Surface texture.</param>
		/// <param name="initializeScene">Initialize scene.</param>
		/// <param name="drawScene">Draw scene.</param>
		/// <param name="finalizeScene">Finalize scene.</param>
		public QGLRenderThread (SurfaceTexture surfaceTexture, Action initializeScene, Action drawScene, Action finalizeScene)
		{
			// All four arguments are required; a null fails here rather than later on the render
			// thread.
			this.surfaceTexture = surfaceTexture ?? throw new ArgumentNullException ("surfaceTexture");
			
			InitializeScene = initializeScene ?? throw new ArgumentNullException ("initializeScene");
			DrawScene = drawScene ?? throw new ArgumentNullException ("drawScene");
			FinalizeScene = finalizeScene ?? throw new ArgumentNullException ("finalizeScene");
			
			id = ++counter;
			// Starts with one free slot, so the first pass through the loop draws a frame without
			// waiting for a signal.
			RenderFlag = new SemaphoreSlim (1);
			tokenSource = new CancellationTokenSource ();
		}
		
		void Run ()
		{
			Render ();
		}
		
		// Render the GL scene
		void Render ()
		{
			// Cancelling this token is what breaks a wait on RenderFlag; the finished flag alone
			// would leave the loop blocked.
			var tokenSource = this.tokenSource.Token;
			
			// Initialization
			// Initializing EGL, the GL context, and scene context all cause a provider to be provided to this context...
			// therefore this has to be done sequentially. Not sure why but weird errors are seen when running
			// initializeScene in parallel with the other two (gl display not initialized error)

			// ensure that all initialization is done synchronously: initializeGL, initializeScene, and renderLoop
			try 
			{
				// Setup runs under the shared lock so that display, context and scene
				// initialization never interleave with another thread's setup or drawing.
				lock (sync) 
				{
					// Android target: If running on UI thread initializeGL asserts "Check failed: s_currentNativeWindow == s_gvr_cardboard_native_window"
					
					// initialize gl
					InitializeGL ();
					InitializeScene ();
				}
			} catch (OperationCanceledException) {
				// Returns without cleanup, since setup may have stopped partway.
				return;
			} catch (Exception ex) {
				var msg = "Failed to initialize OpenGL for plotting. Note that plotting is currently not supported on Android emulators: " + ex.Message;
				QLog.Write (this, msg, QLogLevel.Error);
				// Gracefully handle the exception by displaying a popup on the Start page
				QException.Alert (new QException (msg, ex){ AlertMessage = CoreResources.PlotInitializationFailure });
				return;
			}

			// Render
			// However, the rendering thread appears to work well across multiple threads
			try {
				// Waits for a signal before each frame, so a frame is drawn only once per release
				// of RenderFlag.
				while (!finished) {
					// Block on barrier to await entry into render loop
					RenderFlag.Wait (tokenSource);
					// The token lets Finish wake a thread blocked here; the flag check below
					// catches a Finish that lands after a release.
					if (finished)  
						break;
					
					// render a single frame
					lock (sync) {
						// Another thread may have made its own context current since the last
						// frame, so this one is rebound before drawing.
						MakeCurrent ();
						DrawScene ();
						SwapBuffers ();
					}
					
					// Caps the frame rate at roughly 60 per second, since 1000 / 16 is about 62.
					Thread.Sleep (DEFAULT_SLEEP_DURATION_MS);
				}
			} catch (OperationCanceledException) {
				return;
			} catch (QException ex) {
				QException.Alert (ex);
				return;
			} catch (ObjectDisposedException ex) {
				QLog.Write (this, ex.Message + ": " + ex.ObjectName, QLogLevel.Warning);
			} catch (Exception ex) {
				QLog.LogException (this, ex, QLogLevel.Error);
				QException.Alert (ex);
			} finally {
				FinalizeScene ();
				FinalizeGL ();
			}
		}
		
		/// <summary>
		/// Start rendering
		/// </summary>
		public void Start ()
		{
			task = Task.Run (Run);
		}
		
		/// <summary>
		/// Finish rendering
		/// </summary>
		public void Finish ()
		{
			// Set before cancelling so that a thread woken by the cancel, or by a later release,
			// leaves the loop.
			finished = true;
			
			tokenSource.Cancel ();
		}
		
		/// <summary>
		/// Join the render thread
		/// </summary>
		public void Join ()
		{
			try {
				// Blocks until the render task has ended; any error from it is only logged as a
				// warning.
				task.Wait ();
			}
			catch (Exception ex) {
				QLog.LogException (this, ex, QLogLevel.Warning);
			}
		}
		
		// Private
		void InitializeGL ()
		{
			display = EGL14.EglGetDisplay (EGL14.EglDefaultDisplay);
			if (display == EGL14.EglNoDisplay)
				throw new QException ("Failed to get default display.");
			
			// EGL errors are only logged here; the boolean and handle checks are what stop setup.
			CheckError ();
			
			var major = new int[1];
			var minor = new int[1];
			
			if (!EGL14.EglInitialize (display, major, 0, minor, 0))
				throw new QException ("Failed to initialize EGL display.");
			
			CheckError ();
			
			config = ChooseEGLConfig ();
			if (config == null)
				throw new QException ("EGL config is null", new ArgumentNullException ("config"));
			
			surface = EGL14.EglCreateWindowSurface (display, config, surfaceTexture, surfaceAttribList, 0);
			if (surface == null || surface == EGL14.EglNoSurface)
				throw new QException ("Failed to create EGL window surface.");
			
			CheckError ();
			
			context = EGL14.EglCreateContext (display, config, EGL14.EglNoContext, contextAttribList, 0);
			CheckError ();
			
			MakeCurrent ();
		}
		
		void FinalizeGL ()
		{
			EGL14.EglMakeCurrent (display, EGL14.EglNoSurface, EGL14.EglNoSurface, EGL14.EglNoContext);
			EGL14.EglDestroyContext (display, context);
			CheckError ();
			
			EGL14.EglDestroySurface (display, surface);
			CheckError ();
		}
		
		EGLConfig ChooseEGLConfig ()
		{
			var numConfigs = new int[1];
			var eglConfigs = new EGLConfig[1];
			
			if (!EGL14.EglChooseConfig (display, eglConfigSpec, 0, eglConfigs, 0, 1, numConfigs, 0))
				throw new QException ("Failed to choose EGL config.");
			
			// Zero matches means no config meets the spec, for example one that requires 4
			// samples; the caller treats null as a failure.
			if (numConfigs [0] <= 0)
				return null;
			
			return eglConfigs [0];
		}
		
		void MakeCurrent ()
		{
			// EglMakeCurrent is called only when this context or draw surface is not already
			// current on the calling thread.
			if (!context.Equals (EGL14.EglGetCurrentContext ()) || !surface.Equals (EGL14.EglGetCurrentSurface (EGL14.EglDraw)))
				if (!EGL14.EglMakeCurrent (display, surface, surface, context))
					throw new QException ("Failed to EGL make current.");
		}
		
		void SwapBuffers ()
		{
			if (!EGL14.EglSwapBuffers (display, surface))
				throw new QException ("Failed to EGL swap buffers.");
		}
		
		/// <summary>
		/// Logs any pending EGL error code under this instance's label without throwing.
		/// </summary>
		void CheckError ()
		{
			var e = EGL14.EglGetError ();
			if (e != EGL14.EglSuccess)
				QLog.Write (sender, String.Format ("Received EGL error code: {0}", e), QLogLevel.Error);
		}
	}
}
