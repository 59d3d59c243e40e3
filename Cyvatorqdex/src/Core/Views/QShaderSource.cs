namespace Cyvator.qdex.Core.Views {
	/// <summary>
	/// Defines shader source that is common to all platforms. The shader source defined 
	/// here is independant of the plot orientation (e.g. landscape or portrait).
	/// The only shaders that are deprecated are those that rely on the eyegl_FrontColor,
	/// eyegl_BackColor, eyegl_Color, or eyeMaterials vertex shader outputs or fragment
	/// shader inputs.
	/// </summary>
	public static class QShaderSource {
		/// <summary>
		/// Vertex shader with linear X and Y axes.
		/// </summary>
		public const string LinXYVertexShader = @"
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
            ";

		/// <summary>
		/// Vertex shader with linear X and logarithmic Y.
		/// </summary>
		public const string LinXLogYVertexShader = @"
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
            ";

		/// <summary>
		/// Vertex shader with logarithmic X and linear Y.
		/// </summary>
		public const string LogXLinYVertexShader = @"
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
            ";

		/// <summary>
		/// Vertex shader with logarithmic X and Y axes.
		/// </summary>
		public const string LogXYVertexShader = @"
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
            ";

		/// <summary>
		/// Fragment shader.
		/// </summary>
		public const string FragmentShader = @"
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

            void main(void) {" +
											"gl_FragColor = v_color * " +
											"texture2D(s_texture, " +
											"v_textureCoords).zyxw;" +
											@"
            }
            ";
	}
}
