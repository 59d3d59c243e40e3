using System.Drawing;

namespace Cyvator.qdex.Core.Views {
	/// <summary>
	/// This interface represents the cross-platform limited-public interface for a native 
	/// </summary>
	public interface IQGLView : System.IDisposable {
		/// <summary>
		/// The <c>InitializeGL</c> method is called on when this view is created 
		/// and must allocate and the virtual GPU device for rendering and all GPU 
		/// resources needed for rendering.
		/// </summary>
		void InitializeGL();
		/// <summary>
		/// The <c>Draw</c> method is called on each pass of the main rendering loop 
		/// and is use to render the grid to the screen.
		/// </summary>
		void Draw();
		/// <summary>
		/// The <c>UninitializeGL</c> method is called when the platform window state
		/// is known to be good and the graphics system may be cleaned up.
		/// </summary>
		void UninitializeGL ();
	}
	/// <summary>
	/// This interface represents the cross-platform limited-public interface for a 
	/// native grid view on all platforms. Its primary retsponsibility is rendering, 
	/// so may be thought of as an OpenGL ES renderer.
	/// </summary>
	public interface IQGLViewGrid : IQGLView, System.IDisposable {
		/// <summary>
		/// This event is raised when the view is drawn.
		/// </summary>
		event System.EventHandler OnDraw;
		/// <summary>
		/// This property is the frame for the native view into which the native 
		/// contents are to be drawn.
		/// </summary>
		RectangleF Frame {
			// Sets the region the native contents are drawn into.
			get;
			set;
		}
		/// <summary>
		/// This property is the collecion of all shader textures. The texture 
		/// manager contains the GPU device, allowing for dynamic changing of textures.
		/// </summary>
		IQViewTextureManager TextureManager {
			// Swapping textures through this manager changes what shaders sample without
			// recreating the view.
			get;
		}

	}
}
