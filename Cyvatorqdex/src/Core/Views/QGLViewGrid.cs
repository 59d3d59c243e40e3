/*
 * Draws a plot grid with OpenGL ES 2.0. InitializeGL builds one shader program whose vertex stage
 * applies log10 to each axis the model marks logarithmic. It binds attribute slots before linking,
 * reads uniform locations after linking, and then initializes the X and Y grid line sets. Draw
 * needs InitializeGL to have run with a context current and a Frame of nonzero size. It activates
 * the program, clears the viewport, rebuilds the pan and zoom matrix from the model only when an
 * input changed, draws both line sets, and then raises OnDraw. Setting Frame recomputes the aspect
 * ratio and the frame-relative matrix, and GL objects are deleted by UninitializeGL, not by
 * Dispose.
 */
using System;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using Cyvator.qdex.Core.Models;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Both grid line sets receive this instance in their Draw calls, so they run while this
    /// object's program, transform and blend state are active.
    /// </summary>
    internal class QGLViewGrid : QGLBase, IQGLViewGrid
    {
        /// <summary>
        /// Guards Dispose so the grid lines, texture manager and program are disposed at most once.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set only as the last step of InitializeGL. If program construction or linking throws, it
        /// stays false and Draw keeps throwing.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Axis types are read once in InitializeGL to choose the shader. Offsets and scales are
        /// read on every Draw, and axis ranges are passed to the grid lines.
        /// </summary>
        private readonly IQModelPlot model;
        /// <summary>
        /// Created in InitializeGL and disposed and nulled in Dispose. It stays null if
        /// InitializeGL never ran.
        /// </summary>
        private QGLProgram program;
        /// <summary>
        /// Translation, scale and projection combined. It is kept between frames and rebuilt only
        /// when one of its inputs changes. ApplyTransform builds on the current value.
        /// </summary>
        private Matrix4 transform;
        /// <summary>
        /// Depends only on aspectRatio. It is rebuilt each time Frame is set with nonzero width and
        /// height.
        /// </summary>
        private Matrix4 absoluteTransform;
        // frame
        private RectangleF frame;
        /// <summary>
        /// Height divided by width. It stays 0 until the first Frame of nonzero size.
        /// </summary>
        private float aspectRatio;
        /// <summary>
        /// Once true, it stays true. A later zero-size Frame leaves it set and keeps the previous
        /// aspect ratio, while frameRect still takes the new size.
        /// </summary>
        private bool validFrame;
        // model
        private float offsetX;
        private float offsetY;
        private float scaleX;
        private float scaleY;
        // change management
        private float offsetXOld;
        private float offsetYOld;
        /// <summary>
        /// The Old fields start at 0. Each scale is bounded below by a positive value, so scaleX
        /// never equals its initial 0, and the first ComputeTransform always builds the matrix.
        /// </summary>
        private float scaleXOld;
        private float scaleYOld;
        private float aspectRatioOld;
        // temporary
        private Rectangle frameRect;
        /// <summary>
        /// Static, so every grid instance clears to the same color, and a change applies to all
        /// grids on their next Draw.
        /// </summary>
        public static Color4 DefaultBackgroundColor = Color4.White;
        // texture manager
        private QGLViewTextureManager textureManager;

        /// <summary>
        /// Gets displayable frame.
        /// </summary>
        /// <value>The displayable frame.</value>
        public RectangleF Frame
        {
            // Returns the stored rectangle as set, even if it had zero size.
            get { return frame; }
            set
            {
                // The rectangle and its integer form are stored even when the size check below
                // fails.
                frame = value;
                // Kept in step with frame so that DrawStart does not convert it on each frame.
                frameRect = frame.ToRectangle();
                // Both dimensions must pass IsNotZero. This guards the division in
                // ComputeAspectRatio and keeps a zero-area viewport from enabling Draw.
                if (frame.Width.IsNotZero() && frame.Height.IsNotZero())
                {
                    // Runs before validFrame is set, so absoluteTransform is ready by the first
                    // Draw.
                    ComputeAspectRatio();
                    validFrame = true;
                }
            }
        }
            
        /// <summary>
        /// Uniform locations, indexed by UniformTransform, UniformThickness and UniformSampler.
        /// They are filled in the OnLinked handler.
        /// </summary>
        public int[] Uniforms { get; protected set; }
        /// <summary>
        /// This is an index into Uniforms, not a GL location. The same holds for the next two
        /// properties.
        /// </summary>
        public int UniformTransform { get; protected set; }
        public int UniformThickness { get; protected set; }
        public int UniformSampler { get; protected set; }
        /// <summary>
        /// Attribute slot numbers. They are bound to the shader names before linking, so they are
        /// real GL attribute indices.
        /// </summary>
        public int AttributeCoord2D { get; protected set; }
        public int AttributeColor { get; protected set; }
        public int AttributeTextureCoordinates { get; protected set; }

        /// <summary>
        /// Raised near the end of each successful Draw, after both grid line sets have been drawn.
        /// </summary>
        public event EventHandler OnDraw;

        /// <summary>
        /// Built from the model's X axis. Draw passes it the Y axis minimum and maximum.
        /// </summary>
        public QGLViewGridLines XGridLines { get; private set; }

        /// <summary>
        /// Built from the model's Y axis. Draw passes it the X axis minimum and maximum.
        /// </summary>
        public QGLViewGridLines YGridLines { get; private set; }

        /// <summary>
        /// Runs Dispose(false), which skips every managed and GL cleanup step in this class.
        /// </summary>
        ~QGLViewGrid() { Dispose(false); }

        /// <summary>
        /// Exposes the concrete manager through its interface, so callers can fetch cached textures
        /// without GL calls.
        /// </summary>
        public IQViewTextureManager TextureManager { get { return textureManager; } }

        /// <summary>
        /// Marks this constructor for the Unity container, which supplies the model. No GL call
        /// happens here, so no context is needed.
        /// </summary>
        [Unity.InjectionConstructor]
        public QGLViewGrid(IQModelPlot model)
        {
            // Kept for the object's lifetime. Its axes decide the shader and the grid line sets.
            this.model = model;
            // Three slots, one each for transform, thickness and sampler.
            Uniforms = new int[3];
            UniformTransform = 0;
            // Indices 0, 1 and 2 line up with the three GetUniformLocation calls after linking.
            UniformThickness = 1;
            UniformSampler = 2;
            // Slots 0, 1 and 2 are fixed for coord2d, color and textureCoords before linking.
            AttributeCoord2D = 0;
            AttributeColor = 1;
            AttributeTextureCoordinates = 2;
            // The grid line objects are only constructed here. Their GL setup waits for
            // InitializeGL.
            XGridLines = new QGLViewGridLines(model.XAxis);
            YGridLines = new QGLViewGridLines(model.YAxis);
            // Created here, but its textures are made or deleted only through GL calls in a
            // current context.
            textureManager = new QGLViewTextureManager();
        }

        /// <summary>
        /// Must run once with a GL context current, before any Draw. The model's axis types are
        /// read only here, so a later change of type is not reflected in the shader.
        /// </summary>
        public virtual void InitializeGL()
        {
            #region Program

            // Each branch differs only in the vertex shader's position line: a logarithmic axis
            // takes log10 of that coordinate before the transform, so 100 maps to 2 and 1000 to 3.
            // Values at or below zero have no defined logarithm on that axis.
            if (model.XAxis.Type == QAxisType.Logarithmic && model.YAxis.Type == QAxisType.Logarithmic)
            {
                // Both axes logarithmic: each coordinate takes log10 before the transform.
                program = new QGLProgram(
                    #region Vertex shader
@"
            /*
             * Attribute for the vertex position. Since this is a 2-D plot, only
             * two coordinats are required for the vertex position, x and y.
             */
            attribute vec2 coord2d;

            /*
             * Always use an attribute for color. We can decide whether this color
             * is a constant color or a color array by calling GL.DisableVertexAttribArray
             * or GL.EnableVertexAttribArray respectively. For constant color, use the
             * GL.VertexAttrib function to initialize the color. For a color array, use
             * the GL.VertexAttribPointer to initialize the color array. Hence, we do not
             * need a useColorArray uniform and conditional logic to switch between constant
             * and per-vertex colors.
             *
             * The data type is a vec4, which is floating-point even though the color
             * array is initialized using four unsigned bytes instead of four floats
             * per element because OpenGL will do the conversion of unsigned bytes to
             * floats. By turning on normalization, unsigned byte values of 0 to 255
             * are automatically converted to floating-point values from 0 to 1.
             */
            attribute vec4 color;

            /*
             * Use an attribute for the texture coordinates. If texture coordinates
             * are not used then we will initialize these coordinates to a constant
             * value much like the color attribute.
             */
            attribute vec2 textureCoords;

            // Uniform for storing the thickness of a point
            uniform float thickness; 

            // Uniform for storing the matrix transform for mapping the vertex coordinates
            // (which are the raw series data) into the grid coordinate system.
            uniform mat4 transform; 

            // Varying to pass the color from the vertex shader to the fragment shader.
            varying vec4 v_color;

            // Varying to pass the texture coordinates from the vertex shader
            // to the fragment shader.
            varying vec2 v_textureCoords;

            void main(void) {
                gl_Position = transform * vec4(log(coord2d.x) / log(10.0), log(coord2d.y) / log(10.0), 0.0, 1.0);
                gl_PointSize = thickness;

                // Pass the color to the fragment shader. Note the re-ordering of the
                // color attribute vector. The reason it is re-ordered is that the color
                // is passed as an array of 32-bit unsigned integers when the vertex buffer
                // object is initialized. However, the vertex attribute array is specified
                // as containing elements consisting of four unsigned bytes that are normalized.
                // Hence, the endianness of the processor affects the order of the bytes in
                // the color attribute. Since iOS, Android and Windows are all little-endian,
                // the (A, R, G, B) tuple stored in the 32-bit unsigned integer (with the alpha
                // component in the MSB and the blue component in the LSB), gets stored in
                // memory as (B, G, R, A), where the blue component is in the first memory
                // location and the alpha component in the last memory location (first + 3).
                // Thus the colors in the color attribute appear in the order (x,y,z,w) = (B,G,R,A)
                // when the fragment shader is expecting them in the order (x,y,z,w) = (R,G,B,A).
                // Thus, when passing the color to the fragment shader we have to re-order the
                // color components from (B,G,R,A) to (R,G,B,A) or (x,y,z,w) to (z,y,x,w).
                v_color = color.zyxw;

                // Pass the texture coordinates to the fragment shader.
                v_textureCoords = textureCoords;
            }
            "
                    #endregion
                    ,
                    #region Fragment shader
@"
            /*
             * Set the float precision. Some implementations use high precision
             * while most use medium precision. The GL_FRAGMENT_PRECISION_HIGH
             * preprocessor macro is predefined on those platforms that support
             * high precision floating-point in their fragment shader.
             */
            #ifdef GL_FRAGMENT_PRECISION_HIGH
            precision highp float;
            #else
            precision mediump float;
            #endif

            // Varying to get the color passed from the vertex shader.
            varying vec4 v_color;

            // Varying to get the texture coordinates from the vertex shader.
            varying vec2 v_textureCoords;

            /*
             * Sampler for sampling the 2D texture. When no texture is used then
             * make the texture a one pixel bitmap with value 1.0 and make the
             * texture coordinates (0,0).
             */
            uniform sampler2D s_texture;

            void main(void) {gl_FragColor = v_color * texture2D(s_texture, v_textureCoords).zyxw;
            }
            "
                    #endregion
                );
            }
            else if (model.XAxis.Type == QAxisType.Logarithmic)
            {
                // Only X is logarithmic: x takes log10, and y passes through unchanged.
                program = new QGLProgram(
                    #region Vertex shader
@"
            /*
             * Attribute for the vertex position. Since this is a 2-D plot, only
             * two coordinats are required for the vertex position, x and y.
             */
            attribute vec2 coord2d;

            /*
             * Always use an attribute for color. We can decide whether this color
             * is a constant color or a color array by calling GL.DisableVertexAttribArray
             * or GL.EnableVertexAttribArray respectively. For constant color, use the
             * GL.VertexAttrib function to initialize the color. For a color array, use
             * the GL.VertexAttribPointer to initialize the color array. Hence, we do not
             * need a useColorArray uniform and conditional logic to switch between constant
             * and per-vertex colors.
             *
             * The data type is a vec4, which is floating-point even though the color
             * array is initialized using four unsigned bytes instead of four floats
             * per element because OpenGL will do the conversion of unsigned bytes to
             * floats. By turning on normalization, unsigned byte values of 0 to 255
             * are automatically converted to floating-point values from 0 to 1.
             */
            attribute vec4 color;

            /*
             * Use an attribute for the texture coordinates. If texture coordinates
             * are not used then we will initialize these coordinates to a constant
             * value much like the color attribute.
             */
            attribute vec2 textureCoords;

            // Uniform for storing the thickness of a point
            uniform float thickness; 

            // Uniform for storing the matrix transform for mapping the vertex coordinates
            // (which are the raw series data) into the grid coordinate system.
            uniform mat4 transform; 

            // Varying to pass the color from the vertex shader to the fragment shader.
            varying vec4 v_color;

            // Varying to pass the texture coordinates from the vertex shader
            // to the fragment shader.
            varying vec2 v_textureCoords;

            void main(void) {
                gl_Position = transform * vec4(log(coord2d.x) / log(10.0), coord2d.y, 0.0, 1.0);
                gl_PointSize = thickness;

                // Pass the color to the fragment shader. Note the re-ordering of the
                // color attribute vector. The reason it is re-ordered is that the color
                // is passed as an array of 32-bit unsigned integers when the vertex buffer
                // object is initialized. However, the vertex attribute array is specified
                // as containing elements consisting of four unsigned bytes that are normalized.
                // Hence, the endianness of the processor affects the order of the bytes in
                // the color attribute. Since iOS, Android and Windows are all little-endian,
                // the (A, R, G, B) tuple stored in the 32-bit unsigned integer (with the alpha
                // component in the MSB and the blue component in the LSB), gets stored in
                // memory as (B, G, R, A), where the blue component is in the first memory
                // location and the alpha component in the last memory location (first + 3).
                // Thus the colors in the color attribute appear in the order (x,y,z,w) = (B,G,R,A)
                // when the fragment shader is expecting them in the order (x,y,z,w) = (R,G,B,A).
                // Thus, when passing the color to the fragment shader we have to re-order the
                // color components from (B,G,R,A) to (R,G,B,A) or (x,y,z,w) to (z,y,x,w).
                v_color = color.zyxw;

                // Pass the texture coordinates to the fragment shader.
                v_textureCoords = textureCoords;
            }
            "
                    #endregion
                    , 
                    #region Fragment shader
@"
            /*
             * Set the float precision. Some implementations use high precision
             * while most use medium precision. The GL_FRAGMENT_PRECISION_HIGH
             * preprocessor macro is predefined on those platforms that support
             * high precision floating-point in their fragment shader.
             */
            #ifdef GL_FRAGMENT_PRECISION_HIGH
            precision highp float;
            #else
            precision mediump float;
            #endif

            // Varying to get the color passed from the vertex shader.
            varying vec4 v_color;

            // Varying to get the texture coordinates from the vertex shader.
            varying vec2 v_textureCoords;

            /*
             * Sampler for sampling the 2D texture. When no texture is used then
             * make the texture a one pixel bitmap with value 1.0 and make the
             * texture coordinates (0,0).
             */
            uniform sampler2D s_texture;

            void main(void) {gl_FragColor = v_color * texture2D(s_texture, v_textureCoords).zyxw;
            }
            "
                    #endregion
                );
            }
            else if (model.YAxis.Type == QAxisType.Logarithmic)
            {
                // Only Y is logarithmic: y takes log10, and x passes through unchanged.
                program = new QGLProgram(
                    #region Vertex shader
@"
            /*
             * Attribute for the vertex position. Since this is a 2-D plot, only
             * two coordinats are required for the vertex position, x and y.
             */
            attribute vec2 coord2d;

            /*
             * Always use an attribute for color. We can decide whether this color
             * is a constant color or a color array by calling GL.DisableVertexAttribArray
             * or GL.EnableVertexAttribArray respectively. For constant color, use the
             * GL.VertexAttrib function to initialize the color. For a color array, use
             * the GL.VertexAttribPointer to initialize the color array. Hence, we do not
             * need a useColorArray uniform and conditional logic to switch between constant
             * and per-vertex colors.
             *
             * The data type is a vec4, which is floating-point even though the color
             * array is initialized using four unsigned bytes instead of four floats
             * per element because OpenGL will do the conversion of unsigned bytes to
             * floats. By turning on normalization, unsigned byte values of 0 to 255
             * are automatically converted to floating-point values from 0 to 1.
             */
            attribute vec4 color;

            /*
             * Use an attribute for the texture coordinates. If texture coordinates
             * are not used then we will initialize these coordinates to a constant
             * value much like the color attribute.
             */
            attribute vec2 textureCoords;

            // Uniform for storing the thickness of a point
            uniform float thickness; 

            // Uniform for storing the matrix transform for mapping the vertex coordinates
            // (which are the raw series data) into the grid coordinate system.
            uniform mat4 transform; 

            // Varying to pass the color from the vertex shader to the fragment shader.
            varying vec4 v_color;

            // Varying to pass the texture coordinates from the vertex shader
            // to the fragment shader.
            varying vec2 v_textureCoords;

            void main(void) {
                gl_Position = transform * vec4(coord2d.x, log(coord2d.y) / log(10.0), 0.0, 1.0);
                gl_PointSize = thickness;

                // Pass the color to the fragment shader. Note the re-ordering of the
                // color attribute vector. The reason it is re-ordered is that the color
                // is passed as an array of 32-bit unsigned integers when the vertex buffer
                // object is initialized. However, the vertex attribute array is specified
                // as containing elements consisting of four unsigned bytes that are normalized.
                // Hence, the endianness of the processor affects the order of the bytes in
                // the color attribute. Since iOS, Android and Windows are all little-endian,
                // the (A, R, G, B) tuple stored in the 32-bit unsigned integer (with the alpha
                // component in the MSB and the blue component in the LSB), gets stored in
                // memory as (B, G, R, A), where the blue component is in the first memory
                // location and the alpha component in the last memory location (first + 3).
                // Thus the colors in the color attribute appear in the order (x,y,z,w) = (B,G,R,A)
                // when the fragment shader is expecting them in the order (x,y,z,w) = (R,G,B,A).
                // Thus, when passing the color to the fragment shader we have to re-order the
                // color components from (B,G,R,A) to (R,G,B,A) or (x,y,z,w) to (z,y,x,w).
                v_color = color.zyxw;

                // Pass the texture coordinates to the fragment shader.
                v_textureCoords = textureCoords;
            }
            "
                    #endregion
                    , 
                    #region Fragment shader
@"
            /*
             * Set the float precision. Some implementations use high precision
             * while most use medium precision. The GL_FRAGMENT_PRECISION_HIGH
             * preprocessor macro is predefined on those platforms that support
             * high precision floating-point in their fragment shader.
             */
            #ifdef GL_FRAGMENT_PRECISION_HIGH
            precision highp float;
            #else
            precision mediump float;
            #endif

            // Varying to get the color passed from the vertex shader.
            varying vec4 v_color;

            // Varying to get the texture coordinates from the vertex shader.
            varying vec2 v_textureCoords;

            /*
             * Sampler for sampling the 2D texture. When no texture is used then
             * make the texture a one pixel bitmap with value 1.0 and make the
             * texture coordinates (0,0).
             */
            uniform sampler2D s_texture;

            void main(void) {gl_FragColor = v_color * texture2D(s_texture, v_textureCoords).zyxw;
            }
            "
                    #endregion
                );
            }
            else
            {
                // Both axes linear: coord2d is used as is, with z 0 and w 1.
                program = new QGLProgram(
                    #region Vertex shader
@"
            /*
             * Attribute for the vertex position. Since this is a 2-D plot, only
             * two coordinats are required for the vertex position, x and y.
             */
            attribute vec2 coord2d;

            /*
             * Always use an attribute for color. We can decide whether this color
             * is a constant color or a color array by calling GL.DisableVertexAttribArray
             * or GL.EnableVertexAttribArray respectively. For constant color, use the
             * GL.VertexAttrib function to initialize the color. For a color array, use
             * the GL.VertexAttribPointer to initialize the color array. Hence, we do not
             * need a useColorArray uniform and conditional logic to switch between constant
             * and per-vertex colors.
             *
             * The data type is a vec4, which is floating-point even though the color
             * array is initialized using four unsigned bytes instead of four floats
             * per element because OpenGL will do the conversion of unsigned bytes to
             * floats. By turning on normalization, unsigned byte values of 0 to 255
             * are automatically converted to floating-point values from 0 to 1.
             */
            attribute vec4 color;

            /*
             * Use an attribute for the texture coordinates. If texture coordinates
             * are not used then we will initialize these coordinates to a constant
             * value much like the color attribute.
             */
            attribute vec2 textureCoords;

            // Uniform for storing the thickness of a point
            uniform float thickness; 

            // Uniform for storing the matrix transform for mapping the vertex coordinates
            // (which are the raw series data) into the grid coordinate system.
            uniform mat4 transform; 

            // Varying to pass the color from the vertex shader to the fragment shader.
            varying vec4 v_color;

            // Varying to pass the texture coordinates from the vertex shader
            // to the fragment shader.
            varying vec2 v_textureCoords;

            void main(void) {
                gl_Position = transform * vec4(coord2d, 0.0, 1.0);
                gl_PointSize = thickness;

                // Pass the color to the fragment shader. Note the re-ordering of the
                // color attribute vector. The reason it is re-ordered is that the color
                // is passed as an array of 32-bit unsigned integers when the vertex buffer
                // object is initialized. However, the vertex attribute array is specified
                // as containing elements consisting of four unsigned bytes that are normalized.
                // Hence, the endianness of the processor affects the order of the bytes in
                // the color attribute. Since iOS, Android and Windows are all little-endian,
                // the (A, R, G, B) tuple stored in the 32-bit unsigned integer (with the alpha
                // component in the MSB and the blue component in the LSB), gets stored in
                // memory as (B, G, R, A), where the blue component is in the first memory
                // location and the alpha component in the last memory location (first + 3).
                // Thus the colors in the color attribute appear in the order (x,y,z,w) = (B,G,R,A)
                // when the fragment shader is expecting them in the order (x,y,z,w) = (R,G,B,A).
                // Thus, when passing the color to the fragment shader we have to re-order the
                // color components from (B,G,R,A) to (R,G,B,A) or (x,y,z,w) to (z,y,x,w).
                v_color = color.zyxw;

                // Pass the texture coordinates to the fragment shader.
                v_textureCoords = textureCoords;
            }
            "
                , 
                #endregion
                    #region Fragment shader
@"
            /*
             * Set the float precision. Some implementations use high precision
             * while most use medium precision. The GL_FRAGMENT_PRECISION_HIGH
             * preprocessor macro is predefined on those platforms that support
             * high precision floating-point in their fragment shader.
             */
            #ifdef GL_FRAGMENT_PRECISION_HIGH
            precision highp float;
            #else
            precision mediump float;
            #endif

            // Varying to get the color passed from the vertex shader.
            varying vec4 v_color;

            // Varying to get the texture coordinates from the vertex shader.
            varying vec2 v_textureCoords;

            /*
             * Sampler for sampling the 2D texture. When no texture is used then
             * make the texture a one pixel bitmap with value 1.0 and make the
             * texture coordinates (0,0).
             */
            uniform sampler2D s_texture;

            void main(void) {gl_FragColor = v_color * texture2D(s_texture, v_textureCoords).zyxw;
            }
            "
                    #endregion
                );
            }

            // Attribute locations only take effect at link time, so they are bound when the
            // program is attached, before linking. This fixes coord2d, color and textureCoords to
            // slots 0, 1 and 2, which Draw relies on.
            program.OnAttached += (sender, e) =>
            {
                // A failure is logged, and the handler returns normally rather than rethrowing.
                try
                {
                    // The names must match the attribute names in the vertex shader source
                    // exactly.
                    GL.BindAttribLocation(program.ID, AttributeCoord2D, "coord2d");
                    GL.BindAttribLocation(program.ID, AttributeColor, "color");
                    GL.BindAttribLocation(program.ID, AttributeTextureCoordinates, "textureCoords");
                }
                catch (Exception x)
                {
                    // Logged against this grid through its ToString format.
                    QLog.LogException(this, x);
                }
            };

            // Uniform locations exist only after a successful link. A name the linker drops yields
            // -1, and later GL.Uniform calls on -1 are ignored.
            program.OnLinked += (sender, e) =>
            {
                // get access to uniform variables in the shaders
                try
                {
                    // Stored at the index slots set in the constructor. Draw and the Apply methods
                    // read the transform slot.
                    Uniforms[UniformTransform] = GL.GetUniformLocation(program.ID, "transform");
                    Uniforms[UniformThickness] = GL.GetUniformLocation(program.ID, "thickness");
                    Uniforms[UniformSampler] = GL.GetUniformLocation(program.ID, "s_texture");
                }
                catch (Exception x)
                {
                    // Logged only. Uniforms keeps whatever locations were stored before the
                    // failure.
                    QLog.LogException(this, x);
                }
            };

            // now compile, attach, and link the program
            program.CompileAttachLink();
            #endregion

            // initialize grid lines
            XGridLines.InitializeGL();
            // The program is built first so that the grid lines are initialized after it exists.
            YGridLines.InitializeGL();
            // initialization complete
            initialized = true;
        }

        /// <summary>
        /// Draws one frame: clears the viewport, loads the pan and zoom transform, binds the
        /// default white texture, and draws both grid line sets with alpha blending. Throws if
        /// InitializeGL has not run, and returns without drawing until a frame with nonzero width
        /// and height has been set. Other exceptions are logged, and DrawFinish still runs.
        /// </summary>
        public void Draw()
        {
            // Throws rather than logging, because without a program or uniforms there is nothing
            // to draw.
            if (!initialized)
            {
                // Raised before the try block, so DrawFinish does not run in this case.
                throw new QException("OpenGL object not initialized");
            }
            if (!validFrame) // skip drawing invalid frames
            {
                // Logged on every skipped call, so a view with no size set logs once per frame.
                QLog.Write(this, "Draw operation skipped due to invalid frame.");
                return;
            }
            // Any exception from here to the end is logged rather than thrown, including
            // exceptions from grid lines and OnDraw handlers.
            try
            {
                // start drawing
                DrawStart();
                // update the transformation matrix
                ComputeTransform();
                // apply transformation
                GL.UniformMatrix4(Uniforms[UniformTransform], false, ref transform);
                // activate texturing
                #region Activate Texture
                GL.ActiveTexture(TextureUnit.Texture0);
                // The fragment shader always multiplies by a texture sample. Binding the one-pixel
                // white texture makes that product leave the vertex color unchanged.
                GL.BindTexture(TextureTarget.Texture2D, textureManager.DefaultTexture.TextureId); 
                // Points the s_texture sampler at unit 0, the unit activated above.
                GL.Uniform1(Uniforms[UniformSampler], 0);
                // With the array disabled, every vertex reads the constant (0,0), so the sampler
                // always reads the single texel.
                GL.DisableVertexAttribArray(AttributeTextureCoordinates);
                GL.VertexAttrib2(AttributeTextureCoordinates, 0, 0);
                // These wrap settings apply to the texture currently bound, the default one, and
                // are set again on every frame.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
                #endregion
                // alpha channel
                GL.Enable(EnableCap.Blend);
                // Standard alpha blending, so translucent line colors mix with the cleared
                // background.
                GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                // draw
                XGridLines.Draw(this, model.YAxis.Min, model.YAxis.Max);
                // Each line set receives the opposite axis range, which gives the extent its lines
                // span.
                YGridLines.Draw(this, model.XAxis.Min, model.XAxis.Max);
                // Subscribers draw while this program, the transform and blending are still
                // active, and before Flush.
                OnDraw?.Invoke(this, EventArgs.Empty);
                // finish drawing
                GL.Disable(EnableCap.Blend);
                // Flush submits the queued commands without waiting for them to finish. If an
                // exception occurs before this point, Blend stays enabled.
                GL.Flush();
            }
            catch (Exception x)
            {
                // Logged without rethrowing, so the caller sees Draw return normally after a
                // failed frame.
                QLog.LogException(this, x);
            }
            finally
            {
                // In finally, so the coord2d array is disabled even when drawing fails partway.
                DrawFinish();
            }
        }

        /// <summary>
        /// Deletes GL objects. It needs the same current context and should run before Dispose,
        /// which does not free GPU memory.
        /// </summary>
        public void UninitializeGL()
        {
            // Releases the grid lines first, then the texture manager deletes its cached textures
            // and the default texture.
            YGridLines.UninitializeGL();
            XGridLines.UninitializeGL();
            textureManager.UninitializeGL();
        }

        /// <summary>
        /// Premultiplies an extra matrix onto the current pan and zoom transform and uploads it.
        /// The grid transform field is not changed, so later lines must reapply it.
        /// </summary>
        public void ApplyTransform(Matrix4 secondaryTransform)
        {
            // OpenTK multiplies row vectors, so the secondary matrix applies to vertices first and
            // the grid transform after it. For example, a translation here moves data before pan,
            // zoom and projection.
            secondaryTransform *= transform;
            // This overwrites the transform uniform for the active program. Draw uploads the plain
            // transform once, before the grid lines draw.
            GL.UniformMatrix4(Uniforms[UniformTransform], false, ref secondaryTransform);
        }

        /// <summary>
        /// Same as ApplyTransform, but based on the frame-relative transform, which ignores pan and
        /// zoom.
        /// </summary>
        public void ApplyAbsoluteTransform(Matrix4 transform)
        {
            // Same order as ApplyTransform: the argument applies first, then the frame-relative
            // mapping.
            transform *= absoluteTransform;
            GL.UniformMatrix4(Uniforms[UniformTransform], false, ref transform);
        }

        /// <summary>
        /// Used as the source name when this object writes to QLog.
        /// </summary>
        public override string ToString()
        {
            // Shows the hash code in hexadecimal to tell instances apart.
            return String.Format("QGLViewGrid<0x{0:X}>", GetHashCode());
        }

        /// <summary>
        /// The program must be in use before any GL.Uniform call in Draw, because uniforms apply to
        /// the active program.
        /// </summary>
        private void DrawStart()
        {
            // use grid program
            GL.UseProgram(program.ID);
            // clear viewport
            GL.Viewport(frameRect);
            // Reads the static color at each frame, so a change to it shows on the next Draw.
            GL.ClearColor(DefaultBackgroundColor);
            // Only the color buffer is cleared. Nothing here enables depth testing.
            GL.Clear(ClearBufferMask.ColorBufferBit);
            // enable the coordinate attribute
            GL.EnableVertexAttribArray(AttributeCoord2D);
        }

        /// <summary>
        /// Paired with DrawStart. It runs in Draw's finally block.
        /// </summary>
        private void DrawFinish()
        {
            // disable the coordinate attribute
            GL.DisableVertexAttribArray(AttributeCoord2D);
        }

        /// <summary>
        /// GL objects are not deleted here, because a finalizer thread has no GL context; that is
        /// left to UninitializeGL.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // A second call skips all cleanup but still reaches base.Dispose.
            if (!disposed)
            {
                // The managed parts are disposed only on an explicit Dispose. The finalizer path
                // leaves them alone.
                if (disposing)
                {
                    // Grid lines, then the texture manager, then the program. None of these are
                    // deleted in GL here.
                    XGridLines.Dispose();
                    YGridLines.Dispose();
                    textureManager.Dispose();
                    // The program is null if InitializeGL never ran, hence the conditional call.
                    program?.Dispose();
                    program = null;
                }
                // Marked as disposed on both paths, including the finalizer.
                disposed = true;
            }
            // Called on every Dispose, even when this class has already disposed.
            base.Dispose(disposing);
        }

        /// <summary>
        /// aspectRatio is height over width, so a 200x100 frame gives 0.5. The Frame setter calls
        /// this only after checking that width is nonzero.
        /// </summary>
        private void ComputeAspectRatio()
        {
            // Reads through the Frame property, which returns the field the setter has just
            // stored.
            var frameWidth = Frame.Width;
            var frameHeight = Frame.Height;
            // With a 100 wide, 300 high frame this gives 3, so the projection spans x from -3 to
            // 3.
            aspectRatio = frameHeight / frameWidth;
            // compute absolute transform
            ComputeAbsoluteTransform();
        }

        /// <summary>
        /// Maps unit square coordinates 0..1 onto the full viewport. For example, x=1 becomes 0.5
        /// after the shift, then aspectRatio after scaling, and the orthographic projection maps
        /// that to clip space 1.
        /// </summary>
        private void ComputeAbsoluteTransform()
        {
            // For y, 0 becomes -0.5 after the shift and -1 after scaling by 2, which the
            // projection keeps at -1, the bottom edge. Likewise, y = 1 reaches the top edge.
            absoluteTransform = Matrix4.CreateTranslation(-0.5f, -0.5f, 0) *
                Matrix4.Scale(2f * aspectRatio, 2f, 1) *
                Matrix4.CreateOrthographicOffCenter(-aspectRatio, aspectRatio, -1, 1, -1, +1);
        }

        /// <summary>
        /// The matrix is rebuilt only when the model's offset or scale, or the aspectRatio,
        /// changed since the last frame.
        /// </summary>
        private void ComputeTransform()
        {
            // read model
            offsetX = model.OffsetX.Bounded(float.MinValue, float.MaxValue);
            // Both offsets are passed through Bounded with the full float range before use.
            offsetY = model.OffsetY.Bounded(float.MinValue, float.MaxValue);
            // The lower bound is the smallest normal float, which keeps the scale positive and
            // nonzero so the matrix stays invertible.
            scaleX = model.ScaleX.Bounded(1.1754944e-38f, float.MaxValue);
            // With offsetX -5, scaleX 0.1 and aspectRatio 0.5, data x = 10 becomes 5 after
            // translation and 0.5 after scaling. The projection over -0.5 to 0.5 maps that to clip
            // x = 1, the right edge. On a logarithmic axis, the shader applies log10 before this
            // matrix.
            scaleY = model.ScaleY.Bounded(1.1754944e-38f, float.MaxValue);
            // check for change
            if (offsetX != offsetXOld || offsetY != offsetYOld || scaleX != scaleXOld || scaleY != scaleYOld || aspectRatio != aspectRatioOld)
            {
                // Translation applies first, then scale, then the projection. Offsets are
                // therefore in data units before zoom.
                transform = Matrix4.CreateTranslation(offsetX, offsetY, 0) *
                    Matrix4.Scale(scaleX, scaleY, 1) *
                    Matrix4.CreateOrthographicOffCenter(-aspectRatio, aspectRatio, -1, 1, -1, +1);
                // store provided values
                offsetXOld = offsetX;
                // These values are saved so that the next frame rebuilds the matrix only when the
                // model or the aspect ratio has changed.
                offsetYOld = offsetY;
                scaleXOld = scaleX;
                scaleYOld = scaleY;
                // Saving the aspect ratio lets a resize with the same pan and zoom still rebuild
                // the projection.
                aspectRatioOld = aspectRatio;
            }
        }
    }
}
