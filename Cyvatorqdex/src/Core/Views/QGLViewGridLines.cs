/*
 * QGLConstants derives a nominal line thickness from the device screen density, which it resolves
 * through QContext.Container. QGLViewGridLines draws an axis's major and minor grid lines as GL
 * line pairs through a single buffer. The constructor picks Vertically for an X axis and
 * Horizontally for a Y axis. InitializeGL sizes the arrays from the lengths of the model's Major
 * and Minor sets. Each Draw copies the current positions from the model, fills endpoints that span
 * the opposing axis range, then uploads and draws the major lines, plus border lines at the axis
 * Min and Max, followed by the minor lines.
 */
using System;
using System.Linq;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.ES20;
using Unity;

namespace Cyvator.qdex.Core.Views
{
    /// <summary>
    /// The static constructor runs once, so the thickness stays fixed after first use.
    /// </summary>
    public static class QGLConstants
    {
        public static float NominalLineThickness { get; private set; }

        static QGLConstants()
        {
            NominalLineThickness = (float)QContext.Container.Resolve<IQDevice>().ScreenDensity;
        }
    }

    public class QGLViewGridLines : QGLObject
    {
        private delegate void PositionMethod();

        private Color4 color = Color4.LightGray;
        /// <summary>
        /// Light gray with all three channels at 240, fully opaque.
        /// </summary>
        private Color4 minorColor = new Color4((byte)240, (byte)240, (byte)240, (byte)255);
        /// <summary>
        /// Stays -1 until InitializeGL succeeds.
        /// </summary>
        private float thickness = -1;

        private bool initialized;
        private bool disposed;

        private QModelGridLines model;

        /// <summary>
        /// Positions copied from the model on each Draw; the counts give how many entries are
        /// valid.
        /// </summary>
        private float[] majorGridLinePositions;
        private float[] minorGridLinePositions;
        private int majorGridLineCount;
        private int minorGridLineCount;

        /// <summary>
        /// Two endpoints per line, in the order in which DrawArrays with Lines reads them.
        /// </summary>
        private QPoint[] majorGridLineBuffer;
        private QPoint[] minorGridLineBuffer;

        private PositionMethod PositionGridLines;

        /// <summary>
        /// Span of the opposing axis for the current Draw; each line runs from min to max.
        /// </summary>
        private float opposingAxisMin;
        private float opposingAxisMax;

        /// <summary>
        /// Throws ArgumentNullException when there is no axis or grid-line model, and
        /// NotSupportedException for any dimension other than X or Y.
        /// </summary>
        public QGLViewGridLines(IQModelAxis axis)
        {
            if (axis == null) { throw new ArgumentNullException("axis"); }
            if (axis.Gridlines == null) { throw new ArgumentNullException("gridLines"); }

            switch (axis.Dimension)
            {
                case QAxisDimension.X:
                    this.PositionGridLines = Vertically;
                    break;

                case QAxisDimension.Y:
                    this.PositionGridLines = Horizontally;
                    break;

                default:
                    throw new NotSupportedException("This view class can only draw X or Y axis grid lines.");
            }

            this.model = axis.Gridlines;
        }

        /// <summary>
        /// Generates one buffer into the inherited id and allocates arrays only when that id is
        /// positive; otherwise initialized stays false and Draw retries. Example: 5 major and 10
        /// minor positions give 14 major endpoints and 20 minor endpoints.
        /// </summary>
        public void InitializeGL()
        {
            GL.GenBuffers(1, out id);

            if (this.id > 0)
            {
                this.majorGridLinePositions = new float[this.model.Major.Length];
                this.minorGridLinePositions = new float[this.model.Minor.Length];

                // Two endpoints per line. The major buffer also holds two extra lines, because
                // Horizontally and Vertically write four border endpoints after the major
                // lines.
                this.majorGridLineBuffer = new QPoint[(this.model.Major.Length + 2) * 2];
                this.minorGridLineBuffer = new QPoint[this.model.Minor.Length * 2];

                for (int i = 0; i < this.majorGridLineBuffer.Length; i += 2)
                {
                    this.majorGridLineBuffer[i] = new QPoint();
                }

                for (int i = 0; i < this.minorGridLineBuffer.Length; i += 2)
                {
                    this.minorGridLineBuffer[i] = new QPoint();
                }

                thickness = QGLConstants.NominalLineThickness;
                initialized = true;
            }
        }

        /// <summary>
        /// Returns before the initialization check when neither major nor minor lines are
        /// displayed.
        /// </summary>
        public void Draw(object sender, double from, double to)
        {
            if (disposed) { throw new ObjectDisposedException(GetType().Name, "OpenGL object disposed"); }

            if (!this.model.Axis.DisplayMajorGridLines && !this.model.Axis.DisplayMinorGridLines)
            {
                return;
            }

            // A failed initialization is retried and this frame is skipped.
            if (!initialized)
            {
                QLog.Write(this, "OpenGL object not initialized properly prior to Draw() call");
                InitializeGL();
                return;
            }

            QGLViewGrid grid = sender as QGLViewGrid;

            if (grid == null)
            {
                throw new ArgumentException("This Draw(object, e) method can only support sender of type QGLViewAxes.");
            }

            if (majorGridLineBuffer == null)
            {
                throw new ArgumentNullException("Internal array should not be null by the time this method is called.");
            }

            if (PositionGridLines == null)
            {
                throw new ArgumentNullException("Position method should be set in Initialize()");
            }

            // from and to give the opposing axis range that every line spans.
            this.opposingAxisMin = (float)from;
            this.opposingAxisMax = (float)to;

            // Each copy sets its count through the ref argument.
            this.model.CopyMajor(this.majorGridLinePositions, ref this.majorGridLineCount);
            this.model.CopyMinor(this.minorGridLinePositions, ref this.minorGridLineCount);

            this.PositionGridLines();

            // Draw the grid lines (i.e., the mesh)
            int count = majorGridLineCount + 2;  // one line each for the borders

            // The major count includes two border lines, so 5 major positions draw 7 lines, which
            // is 14 vertices.
            GL.BindBuffer(BufferTarget.ArrayBuffer, this.ID);
            GL.EnableVertexAttribArray(grid.AttributeCoord2D);
            GL.VertexAttribPointer(grid.AttributeCoord2D, 2, VertexAttribPointerType.Float, false, 0, IntPtr.Zero);
            // With the color array disabled, the VertexAttrib4 calls below give every line one
            // constant color.
            GL.DisableVertexAttribArray(grid.AttributeColor);
            GL.LineWidth(this.thickness);

            /** Draw major grid */
            if (this.model.Axis.DisplayMajorGridLines)
            {
                // Size is lines × 2 endpoints × 2 floats × 4 bytes; 7 lines upload 112 bytes.
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(count * 2 * sizeof(float) * 2), this.majorGridLineBuffer, BufferUsage.DynamicDraw);
                GL.VertexAttrib4(grid.AttributeColor, color.R, color.G, color.B, color.A);
                GL.DrawArrays(BeginMode.Lines, 0, count * 2);
            }

            /** Draw minor grid */
            if (this.model.Axis.DisplayMinorGridLines)
            {
                // Reuses the same buffer, replacing the major data after it has been drawn.
                GL.BufferData(BufferTarget.ArrayBuffer, (IntPtr)(minorGridLineCount * 2 * sizeof(float) * 2), this.minorGridLineBuffer, BufferUsage.DynamicDraw);
                GL.VertexAttrib4(grid.AttributeColor, minorColor.R, minorColor.G, minorColor.B, minorColor.A);
                GL.DrawArrays(BeginMode.Lines, 0, minorGridLineCount * 2);
            }

            GL.BindBuffer(BufferTarget.ArrayBuffer, 0);
            // CopyMajor sets the count again on the next Draw.
            majorGridLineCount = 0;
        }

        public void UninitializeGL()
        {
            GL.DeleteBuffers(1, ref id);
        }

        /// <summary>
        /// Used for a Y axis: each line keeps one Y value and runs across the opposing X range; the
        /// two border lines sit at the axis Min and Max.
        /// </summary>
        private void Horizontally()
        {
            int offset = 0;

            for (int i = 0; i < majorGridLineCount; i++)
            {
                majorGridLineBuffer[offset].X = opposingAxisMin;
                majorGridLineBuffer[offset].Y = majorGridLinePositions[i];
                majorGridLineBuffer[offset + 1].X = opposingAxisMax;
                majorGridLineBuffer[offset + 1].Y = majorGridLinePositions[i];
                offset += 2;
            }

            // Force top and bottom border lines on axis to be drawn
            majorGridLineBuffer[offset].X = opposingAxisMin;
            majorGridLineBuffer[offset].Y = (float)this.model.Axis.Min;
            majorGridLineBuffer[offset + 1].X = opposingAxisMax;
            majorGridLineBuffer[offset + 1].Y = (float)this.model.Axis.Min;
            offset += 2;
            majorGridLineBuffer[offset].X = opposingAxisMin;
            majorGridLineBuffer[offset].Y = (float)this.model.Axis.Max;
            majorGridLineBuffer[offset + 1].X = opposingAxisMax;
            majorGridLineBuffer[offset + 1].Y = (float)this.model.Axis.Max;
            
            offset = 0;

            for (int i = 0; i < minorGridLineCount; i++)
            {
                minorGridLineBuffer[offset].X = opposingAxisMin;
                minorGridLineBuffer[offset].Y = minorGridLinePositions[i];
                minorGridLineBuffer[offset + 1].X = opposingAxisMax;
                minorGridLineBuffer[offset + 1].Y = minorGridLinePositions[i];
                offset += 2;
            }
        }

        /// <summary>
        /// Used for an X axis: each line keeps one X value and runs across the opposing Y range;
        /// the two border lines sit at the axis Min and Max.
        /// </summary>
        private void Vertically()
        {
            int offset = 0;

            for (int i = 0; i < majorGridLineCount; i++)
            {
                majorGridLineBuffer[offset].X = majorGridLinePositions[i];
                majorGridLineBuffer[offset].Y = opposingAxisMin;
                majorGridLineBuffer[offset + 1].X = majorGridLinePositions[i];
                majorGridLineBuffer[offset + 1].Y = opposingAxisMax;
                offset += 2;
            }

            // Force left and right border lines on axis to be drawn            
            majorGridLineBuffer[offset].X = (float)this.model.Axis.Min;
            majorGridLineBuffer[offset].Y = opposingAxisMin;
            majorGridLineBuffer[offset + 1].X = (float)this.model.Axis.Min;
            majorGridLineBuffer[offset + 1].Y = opposingAxisMax;
            offset += 2;
            majorGridLineBuffer[offset].X = (float)this.model.Axis.Max;
            majorGridLineBuffer[offset].Y = opposingAxisMin;
            majorGridLineBuffer[offset + 1].X = (float)this.model.Axis.Max;
            majorGridLineBuffer[offset + 1].Y = opposingAxisMax;
            
            offset = 0;
            for (int i = 0; i < minorGridLineCount; i++)
            {
                minorGridLineBuffer[offset].X = minorGridLinePositions[i];
                minorGridLineBuffer[offset].Y = opposingAxisMin;
                minorGridLineBuffer[offset + 1].X = minorGridLinePositions[i];
                minorGridLineBuffer[offset + 1].Y = opposingAxisMax;
                offset += 2;
            }
        }

        /// <summary>
        /// Sets the flag that makes a later Draw throw ObjectDisposedException, then runs the base
        /// disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
