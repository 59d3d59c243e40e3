/*
 * Draws one data series as an OpenGL ES 2.0 vertex array on a QGLViewGrid. The constructor sizes
 * local arrays from the capacities of the model's buffers and fills them through CopyDrawBuffer.
 * InitializeGL then creates three GL buffers and picks a texture from the texture manager. Each
 * Draw uploads the local copies into those buffers, binds the grid's shader attributes and
 * uniforms, and makes one DrawArrays call whose primitive comes from the model's DrawMode. When
 * the model's AutoUpdateDrawBuffer is set, Draw copies from the model again every frame; otherwise
 * callers refresh the copy through UpdateDrawBuffer.
 */
using System;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Models;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// Most public properties read or write the model directly; only the copied arrays, counts,
    /// transform, texture and style values are held here.
    /// </summary>
    public class QGLViewDataSeries : QViewGroup, IQGLViewDataSeries<QPoint>
    {
        /// <summary>
        /// Set to this instance in Load.
        /// </summary>
        public QGLViewDataSeries NativeView { get; protected set; }
        public override string EntityName => "Plot";

        /// <summary>
        /// Marks a buffer slot that holds no GL buffer; Draw treats a negative Position slot as a
        /// sign that buffers must be generated again.
        /// </summary>
        protected const int INVALID_OBJECT_ID = -1;
        /// <summary>
        /// Point size is eight times the line thickness, for example 2 × 1 × 8 = 16 when the
        /// nominal thickness is 2 and the style multiple is 1.
        /// </summary>
        protected const float POINT_THICKNESS_MULTIPLIER = 8f;        

        /// <summary>
        /// Constant vertex color used when the series has no per-vertex colors; taken from the
        /// model at construction and replaced by the ForegroundColor style when one is present.
        /// </summary>
        private Color4 color = Color4.Black;
        private float thickness = 1;
        private float pointThickness = 1;

        /// <summary>
        /// GL buffer names, indexed by VertexBufferObjectIndex.
        /// </summary>
        private int[] vertexBufferObjects;
        private IQViewTexture texture;
        private bool disposed;
        /// <summary>
        /// True only when GenBuffers returned a positive name for every slot.
        /// </summary>
        private bool initialized;

        private BeginMode drawMode = BeginMode.LineStrip;
        /// <summary>
        /// Number of points copied by the last CopyDrawBuffer and drawn by Draw.
        /// </summary>
        private int count;

        private int colorCount;
        private int coordinateCount;

        /// <summary>
        /// Sized once to the model buffers' capacities; only the first count, colorCount or
        /// coordinateCount entries are valid.
        /// </summary>
        private QPoint[] array;
        private QColor[] colorArray;
        private QPoint[] coordinateArray;

        private IQDataSeries<QPoint> model;
        /// <summary>
        /// OpenTK copy of the model's matrixf transform, rebuilt in CopyDrawBuffer and handed to
        /// the grid in Draw.
        /// </summary>
        private Matrix4 transform;
        private IQViewTextureManager textureManager;

        private TextureWrapMode wrapS;
        private TextureWrapMode wrapT;

        public event EventHandler<QDataSeriesEventArgs> OnUpdateDrawBuffer;

        public IQDataBuffer<QPoint> Points
        {
            get { return model.Points; }
        }

        public IQDataBuffer<QColor> Colors
        {
            get { return model.Colors; }
        }

        public IQTextureCoordinates TextureCoordinates
        {
            get { return model.TextureCoordinates; }
        }

        public QColor Color
        {
            get { return model.Color;  }
            set { model.Color = value; }
        }

        public matrixf Transform
        {
            get { return model.Transform; }
        }

        public bool Visible
        {
            get { return model.Visible;  }
            set { model.Visible = value; }
        }

        public QDrawMode DrawMode
        {
            get { return model.DrawMode;  }
            set { model.DrawMode = value; }
        }

        public QSeriesAnchor Anchor
        {
            get { return model.Anchor; }
            set { model.Anchor = value; }
        }

        public bool ShownInLegend
        {
            get { return model.ShownInLegend;  }
            set { model.ShownInLegend = value; }
        }

        public bool AutoUpdateDrawBuffer
        {
            // Returns false instead of throwing when no model is set.
            get { return model != null && model.AutoUpdateDrawBuffer; }
        }

        /// <summary>
        /// Passed on to the model, like the properties above.
        /// </summary>
        public void Update(QPlotEventArgs e = null)
        {
            model.Update(e);
        }

        /// <summary>
        /// NumberOfVertexBufferObjects is the slot count (3), used as the array length and
        /// GenBuffers count.
        /// </summary>
        private enum VertexBufferObjectIndex
        {
            Position                    = 0,
            Color                       = 1,
            TextureCoordinates          = 2,
            NumberOfVertexBufferObjects = 3
        }

        /// <summary>
        /// The arrays keep the capacities the model has at this moment. coordinateArray stays null
        /// when the model has no texture coordinates. CopyDrawBuffer runs before any GL context
        /// work, and because initialized is still false it does not choose a texture yet.
        /// </summary>
        public QGLViewDataSeries(IQDataSeries<QPoint> model) : base(model)
        {
            this.model = model;
            color = model.Color.ToColor4();
            transform = Matrix4.Identity;

            wrapS = TextureWrapMode.ClampToEdge;
            wrapT = TextureWrapMode.ClampToEdge;

            vertexBufferObjects = new int[(int)VertexBufferObjectIndex.NumberOfVertexBufferObjects];

            for (int i = 0; i < vertexBufferObjects.Length; i++)
            {
                vertexBufferObjects[i] = INVALID_OBJECT_ID;
            }

            array = new QPoint[model.Points.Capacity];
            colorArray = new QColor[model.Colors.Capacity];

            if (model.TextureCoordinates != null)
            {
                coordinateArray = new QPoint[model.TextureCoordinates.Points.Capacity];
            }

            CopyDrawBuffer();
        }

        /// <summary>
        /// Calls are dropped from non-DEBUG builds; the returned error code is discarded, so the
        /// call only reads and clears the GL error flag.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        protected void DebugOpenGLError()
        {
            GL.GetError();
        }

        public void InitializeGL(IQViewTextureManager textureManager)
        {
            this.textureManager = textureManager;

            // Fills every slot with a new buffer name.
            GL.GenBuffers((int)VertexBufferObjectIndex.NumberOfVertexBufferObjects, vertexBufferObjects);

            initialized = true;
            // Any name of 0 or below leaves initialized false.
            for (int i = 0; i < vertexBufferObjects.Length; i++)
            {
                initialized = initialized && vertexBufferObjects[i] > 0;
            }

            // Must follow the textureManager assignment, because the texture is looked up through
            // it.
            UpdateTexture();
        }

        /// <summary>
        /// Checks state, refreshes the copy when auto-updating, then sets up position, texture and
        /// color attributes before drawing; every failure is logged rather than thrown to the
        /// caller.
        /// </summary>
        public void Draw(object sender, EventArgs e)
        {
            try
            {
                if (disposed) { throw new ObjectDisposedException(GetType().Name, "OpenGL object disposed"); }

                // After UninitializeGL the slots are -1, so buffers are generated again with the
                // stored texture manager.
                if (vertexBufferObjects[(int)VertexBufferObjectIndex.Position] < 0)
                {
                    InitializeGL(textureManager);
                }

                // A failed initialization is retried and this frame is skipped.
                if (!initialized)
                {
                    QLog.Write(this, "OpenGL object not initialized properly prior to Draw() call");
                    InitializeGL(textureManager);
                    return;
                }

                QGLViewGrid grid = sender as QGLViewGrid;

                if (grid == null)
                {
                    throw new ArgumentException("This Draw(object, e) method can only support sender of type QGLViewGrid.");
                }

                if (array == null)
                {
                    throw new ArgumentNullException("Internal array should not be null by the time this method is called.");
                }

                if (colorArray == null)
                {
                    throw new ArgumentNullException("Internal colorArray should not be null by the time this method is called.");
                }

                // An invisible series uploads nothing and keeps its current count.
                if (!model.Visible)
                {
                    return;
                }

                if (this.AutoUpdateDrawBuffer)
                {
                    CopyDrawBuffer();
                }

                // The texture was chosen by UpdateTexture during InitializeGL or a later
                // CopyDrawBuffer.
                texture.Update();

                SetDrawMode();

                // Axes places the series in axis coordinates; View uses the absolute transform;
                // any other anchor leaves the grid transform as it is.
                switch (this.Anchor)
                {
                    case QSeriesAnchor.Axes:
                    grid.ApplyTransform(transform);
                    break;

                    case QSeriesAnchor.View:
                    grid.ApplyAbsoluteTransform(transform);
                    break;

                    default:
                    break;
                }

                GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferObjects[(int)VertexBufferObjectIndex.Position]);
                // Counts each point as two floats (X, Y), so 100 points upload 800 bytes.
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(this.count * 2 * sizeof(float)), this.array, BufferUsage.DynamicDraw);
                GL.EnableVertexAttribArray(grid.AttributeCoord2D);
                GL.VertexAttribPointer(grid.AttributeCoord2D, 2, VertexAttribPointerType.Float, false, 0, IntPtr.Zero);

                GL.ActiveTexture(TextureUnit.Texture0);
                GL.BindTexture(TextureTarget.Texture2D, texture.TextureId);
                GL.Uniform1(grid.Uniforms[grid.UniformSampler], 0);

                // With no texture coordinates every vertex samples the texture at the constant
                // coordinate (0, 0).
                if (this.coordinateCount == 0)
                {
                    GL.DisableVertexAttribArray(grid.AttributeTextureCoordinates);
                    GL.VertexAttrib2(grid.AttributeTextureCoordinates, 0.0f, 0.0f);
                }
                else
                {
                    GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferObjects[(int)VertexBufferObjectIndex.TextureCoordinates]);
                    GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(this.coordinateCount * 2 * sizeof(float)), this.coordinateArray, BufferUsage.DynamicDraw);
                    GL.EnableVertexAttribArray(grid.AttributeTextureCoordinates);
                    GL.VertexAttribPointer(grid.AttributeTextureCoordinates, 2, VertexAttribPointerType.Float, true, 0, IntPtr.Zero);
                }

                // Wrap modes come from the last CopyDrawBuffer and apply to the texture bound
                // above.
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)wrapS);
                GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)wrapT);

                // With no per-vertex colors the whole series takes the constant color as a fixed
                // attribute value.
                if (this.colorCount == 0)
                {
                    GL.DisableVertexAttribArray(grid.AttributeColor);
                    GL.VertexAttrib4(grid.AttributeColor, color.B, color.G, color.R, color.A);
                }
                else
                {
                    GL.BindBuffer(BufferTarget.ArrayBuffer, vertexBufferObjects[(int)VertexBufferObjectIndex.Color]);
                    // Four bytes per color, so 10 colors upload 40 bytes; the bytes are normalized
                    // to the 0..1 range.
                    GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(this.colorCount * 4 * sizeof(byte)), this.colorArray, BufferUsage.DynamicDraw);
                    GL.EnableVertexAttribArray(grid.AttributeColor);
                    GL.VertexAttribPointer(grid.AttributeColor, 4, VertexAttribPointerType.UnsignedByte, true, 0, IntPtr.Zero);
                }

                // The point-size uniform serves the Points mode and the line width serves the line
                // modes; both come from ApplyStyle.
                GL.Uniform1(grid.Uniforms[grid.UniformThickness], pointThickness);
                GL.LineWidth(thickness);

                // Draws count vertices from the start of the buffer; a count of 0 draws nothing.
                GL.DrawArrays(drawMode, 0, count);

                GL.BindBuffer(BufferTarget.ArrayBuffer, INVALID_OBJECT_ID);

                // In auto mode the next Draw refills count through CopyDrawBuffer before it draws.
                if (this.AutoUpdateDrawBuffer)
                {
                    count = 0;
                }
            }
            catch (ObjectDisposedException ode)
            {
                // A disposed series is only logged; every other exception is logged and raised as
                // an alert.
                QLog.Write(this, ode.Message + ": " + ode.ObjectName);
            }
            catch (Exception ex)
            {
                QLog.LogException(this, ex, QLogLevel.Error);
                QException.Alert(ex);
            }
        }

        /// <summary>
        /// Manual refresh for series that don't auto-update; its signature lets it be subscribed as
        /// an event handler. It throws a QException in auto mode, where Draw already copies every
        /// frame.
        /// </summary>
        public void UpdateDrawBuffer(object sender = null, QDataSeriesEventArgs e = null)
        {
            if (this.AutoUpdateDrawBuffer)
            {
                throw new QException("This method should not be called if AutoUpdateDrawBuffer == true.");
            }

            CopyDrawBuffer();
        }

        /// <summary>
        /// Frees the GL buffers and resets the slots to INVALID_OBJECT_ID, so the next Draw
        /// regenerates them. The texture manager is kept, so that Draw can take its texture again.
        /// </summary>
        public void UninitializeGL()
        {
            // Dropping the texture lets the next InitializeGL choose it again.
            texture = null;

            GL.BindBuffer(BufferTarget.ArrayBuffer, INVALID_OBJECT_ID);
            GL.DeleteBuffers(vertexBufferObjects.Length, vertexBufferObjects);

            for (int i = 0; i < vertexBufferObjects.Length; i++)
            {
                vertexBufferObjects[i] = INVALID_OBJECT_ID;
            }
        }

        public override void Load()
        {
            base.Load();
            // Assigned after base.Load.
            this.NativeView = this;
        }

        public override void Unload()
        {
            base.Unload();
        }

        /// <summary>
        /// Example: nominal thickness 2 and a LineThickness style of -1.5 give a line width of 3
        /// and a point size of 24, because the multiple's sign is dropped.
        /// </summary>
        public override void ApplyStyle()
        {
            var thicknessMultiple = Style.GetStyle<float>(QStyleKey.LineThickness, 1f);

            this.thickness = QGLConstants.NominalLineThickness * Math.Abs(thicknessMultiple);
            this.pointThickness = QGLConstants.NominalLineThickness * Math.Abs(thicknessMultiple) * POINT_THICKNESS_MULTIPLIER;

            QColor color;

            // The current color is kept when the style has no foreground color.
            if (Style.TryGetStyle(QStyleKey.ForegroundColor, out color))
            {
                this.color = color.ToColor4();
            }
        }

        public override void UpdateNativeView()
        {
            // Restyles only when flagged, then calls model.Update(null) so the model can react.
            if (StyleNeedsUpdate)
            {
                this.ApplyStyle();
                this.model.Update(null);
            }
        }

        /// <summary>
        /// Uses the manager's texture for the model's texture source, or the manager's default when
        /// there is no source; with no manager the texture becomes null.
        /// </summary>
        private void UpdateTexture()
        {
            var source = this.model.TextureCoordinates?.Texture;

            if (source != null)
            {
                this.texture = this.textureManager?.GetTexture(source);
                return;
            }

            this.texture = this.textureManager?.DefaultTexture;
        }

        /// <summary>
        /// Maps the model's wrap setting to GL; MirroredRepeat is taken from the All enumeration
        /// and cast, and any unlisted value falls back to ClampToEdge.
        /// </summary>
        private TextureWrapMode GetWrapMode(QTextureCoordinateWrapMode wrapping)
        {
            switch (wrapping)
            {
                case QTextureCoordinateWrapMode.ClampToEdge:
                    return TextureWrapMode.ClampToEdge;

                case QTextureCoordinateWrapMode.Repeat:
                    return TextureWrapMode.Repeat;

                case QTextureCoordinateWrapMode.MirroredRepeat:
                    return (TextureWrapMode)All.MirroredRepeat;
            }

            return TextureWrapMode.ClampToEdge;
        }

        /// <summary>
        /// Holds Points and Colors locked while copying, and texture coordinates under their own
        /// nested lock, and releases the locks in reverse order in finally. Exceptions are logged
        /// and not rethrown, so a failure can leave counts and arrays partly updated.
        /// </summary>
        private void CopyDrawBuffer()
        {
            this.Points.Lock();
            this.Colors.Lock();

            try
            {
                this.count = this.Points.Count;
                this.Points.CopyUnlockedTo(this.array, 0);

                this.colorCount = this.Colors.Count;
                this.Colors.CopyUnlockedTo(this.colorArray, 0);

                if (this.TextureCoordinates != null)
                {
                    this.TextureCoordinates.Points.Lock();

                    try
                    {
                        this.coordinateCount = this.TextureCoordinates.Points.Count;
                        this.TextureCoordinates.Points.CopyUnlockedTo(this.coordinateArray, 0);
                    }
                    finally
                    {
                        this.TextureCoordinates.Points.Unlock();
                    }

                    wrapS = GetWrapMode(this.TextureCoordinates.WrapS);
                    wrapT = GetWrapMode(this.TextureCoordinates.WrapT);

                    // The texture is re-chosen only after InitializeGL, and only when the model's
                    // texture source differs from the one the current view texture holds.
                    if (this.initialized)
                    {
                        if (this.TextureCoordinates.Texture != this.texture?.Texture)
                        {
                            this.UpdateTexture();
                        }
                    }
                }
                else
                {
                    this.coordinateCount = 0;
                }

                // Each OpenTK element Mrc takes transform.at(c, r), so the two indices are swapped
                // between the matrices; at is used with indices 1 through 4.
                matrixf transform = this.model.Transform;

                this.transform.M11 = transform.at(1, 1);
                this.transform.M21 = transform.at(1, 2);
                this.transform.M31 = transform.at(1, 3);
                this.transform.M41 = transform.at(1, 4);

                this.transform.M12 = transform.at(2, 1);
                this.transform.M22 = transform.at(2, 2);
                this.transform.M32 = transform.at(2, 3);
                this.transform.M42 = transform.at(2, 4);

                this.transform.M13 = transform.at(3, 1);
                this.transform.M23 = transform.at(3, 2);
                this.transform.M33 = transform.at(3, 3);
                this.transform.M43 = transform.at(3, 4);

                this.transform.M14 = transform.at(4, 1);
                this.transform.M24 = transform.at(4, 2);
                this.transform.M34 = transform.at(4, 3);
                this.transform.M44 = transform.at(4, 4);
            }
            catch (ObjectDisposedException ode)
            {
                QLog.Write(this, ode.Message + ": " + ode.ObjectName);
            }
            catch (Exception ex)
            {
                QLog.LogException(this, ex, QLogLevel.Error);
            }
            finally
            {
                this.Colors.Unlock();
                this.Points.Unlock();
            }
        }

        /// <summary>
        /// Maps the model's draw mode to a GL primitive; an unlisted mode throws
        /// NotSupportedException, which Draw catches and logs.
        /// </summary>
        private void SetDrawMode()
        {
            switch (this.DrawMode)
            {
                case QDrawMode.Line:
                    this.drawMode = BeginMode.LineStrip;
                    break;

                case QDrawMode.LineSegments:
                    this.drawMode = BeginMode.Lines;
                    break;

                case QDrawMode.ClosedLine:
                    this.drawMode = BeginMode.LineLoop;
                    break;

                case QDrawMode.Points:
                    this.drawMode = BeginMode.Points;
                    break;

                case QDrawMode.Triangles:
                    this.drawMode = BeginMode.Triangles;
                    break;

                case QDrawMode.SegmentedFill:
                    this.drawMode = BeginMode.TriangleStrip;
                    break;

                case QDrawMode.RadialFill:
                    this.drawMode = BeginMode.TriangleFan;
                    break;

                default:
                    throw new NotSupportedException(string.Format("Selected draw mode {0} is not supported for drawing.", this.DrawMode));
            }
        }

        /// <summary>
        /// Marks the series disposed and clears the texture and buffer slots; a later Draw only
        /// logs an ObjectDisposedException.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                texture = null;

                for (int i = 0; i < vertexBufferObjects.Length; i++)
                {
                    vertexBufferObjects[i] = INVALID_OBJECT_ID;
                }
            }
        }
    }
}
