/*
 * Keeps a plot series whose points sit in a data buffer, with a color buffer and optional texture
 * coordinates alongside it. Every buffer the series owns has HandleBufferUpdated attached to its
 * update event, and each property setter calls Update() only when the value really changes.
 * Update() either leaves redrawing to the base class, or first raises OnUpdateDrawBuffer when
 * AutoUpdateDrawBuffer is off. QModelDataSeriesPoint adds typed accessors and Add/Remove overloads
 * that keep the side buffers in step with the points. It also scans a locked snapshot of the
 * points to find axis ranges.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Data;
using Cyvator.qdex.Core.Numerics;
using Cyvator.qdex.Core.Style;

namespace Cyvator.qdex.Core.Models
{
    public abstract class QModelDataSeries<T> : QModelPlotElement, IQModelDataSeries<T>
    {
        public const QColor DefaultColor = QColor.Black;
        public const QDrawMode DefaultDrawMode = QDrawMode.Line;
        public const QSeriesAnchor DefaultAnchor = QSeriesAnchor.Axes;

        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                // Assigning the same text again calls no Update, so repeated assignments cause no
                // redraw.
                if (title != value)
                {
                    title = value;
                    Update();
                }
            }
        }
        private string title = string.Empty;

        public event QValueChangedHandler<string> OnTitleChanged;

        public void TitleChanged(string text)
        {
            Title = text;
        }

        public bool ShownInLegend { get; set; }

        public bool IgnoreForAutoscaling { get; set; }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if (value != visible) {
                    visible = value;
                    Update();
                }
            }
        }

        public QColor Color
        {
            get { return color; }
            set
            {
                if (value != color) {
                    color = value;
                    Update();
                }
            }
        }

        public matrixf Transform
        {
            get { return transform; }
            set
            {
                if (value != transform) {
                    transform = value;
                    Update();
                }
            }
        }

        public IQDataBuffer<T> Points
        {
            get
            {
                return buffer;
            }
            // The handler is removed from the old buffer before the new one is attached, so a
            // replaced buffer no longer causes updates on this series. The value must not be null,
            // because the new buffer is subscribed to right away.
            protected set
            {
                if (buffer != null) {
                    buffer.OnUpdated -= HandleBufferUpdated;
                    buffer = null;
                }
                buffer = value;
                buffer.OnUpdated += HandleBufferUpdated;
            }
        }

        public IQDataBuffer<QColor> Colors
        {
            get
            {
                return colorBuffer;
            }
            // Same detach-then-attach rule as Points, for the per-point color buffer.
            protected set
            {
                if (colorBuffer != null) {
                    colorBuffer.OnUpdated -= HandleBufferUpdated;
                    colorBuffer = null;
                }
                colorBuffer = value;
                colorBuffer.OnUpdated += HandleBufferUpdated;
            }
        }

        public IQTextureCoordinates TextureCoordinates
        {
            get
            {
                return textureCoordinates;
            }
            // The series listens to the coordinate buffer inside the texture coordinates object
            // (Points), not to the object itself.
            protected set
            {
                if (textureCoordinates != null) {
                    textureCoordinates.Points.OnUpdated -= HandleBufferUpdated;
                    textureCoordinates = null;
                }
                textureCoordinates = value;
                textureCoordinates.Points.OnUpdated += HandleBufferUpdated;
            }
        }

        public bool AutoUpdateDrawBuffer { get; set; }

        public event EventHandler<QDataSeriesEventArgs> OnUpdateDrawBuffer;

        public QDrawMode DrawMode { get; set; }

        public QSeriesAnchor Anchor { get; set; }


        IQDataBuffer<T> buffer;
        IQDataBuffer<QColor> colorBuffer;
        IQTextureCoordinates textureCoordinates;
        QColor color;
        matrixf transform;
        bool visible;

        public QModelDataSeries(IQModelPlot parent, IQDataBuffer<T> buffer)
            : base(parent)
        {
            Points = buffer;
            // The color buffer is sized from the point buffer's capacity, so both can hold one
            // entry per point.
            Colors = new QCircularBufferColor(buffer.Capacity);
            // Texture coordinates start unset, so any overload that uses them needs
            // TextureCoordinates assigned first.
            textureCoordinates = null;
            color = QColor.Black;
            transform = matrixf.eye(4);
            // The field starts out false, so this goes through the setter and already calls
            // Update() during construction.
            Visible = true;
            AutoUpdateDrawBuffer = true;
            IgnoreForAutoscaling = false;
            DrawMode = QDrawMode.Line;
            Anchor = QSeriesAnchor.Axes;
        }

        public void AddData(T data)
        {
            Points.Add(data);
        }

        public virtual void Clear()
        {
            Points.Clear();
        }

        public override void Reset()
        {
            Clear();
        }

        /// <summary>
        /// With AutoUpdateDrawBuffer off, subscribers get OnUpdateDrawBuffer with null event args
        /// on every update, before the base update runs.
        /// </summary>
        public override void Update(QPlotEventArgs e = null)
        {
            if (!AutoUpdateDrawBuffer) {
                OnUpdateDrawBuffer?.Invoke(this, null);
            }
            base.Update(e);
        }

        [Obsolete]
        public void UpdateDrawBuffer(object sender = null, QDataSeriesEventArgs e = null)
        {
            throw new NotSupportedException("QModelDataSeries.DrawManual(..) should never be called directly.");
        }

        /// <summary>
        /// With AutoUpdateDrawBuffer off, changes to the point, color or texture buffers trigger no
        /// Update here. Only property changes that call Update() then reach OnUpdateDrawBuffer.
        /// </summary>
        protected virtual void HandleBufferUpdated(object sender, QDataBufferEventArgs e)
        {
            if (AutoUpdateDrawBuffer) {
                Update();
            }
        }
    }

    public class QModelDataSeriesPoint : QModelDataSeries<QPoint>
    {
        /// <summary>
        /// Uses a default capacity of 5000 points.
        /// </summary>
        public QModelDataSeriesPoint(IQModelPlot parent)
            : base(parent, new QCircularBufferPoint(5000))
        {}

        public QModelDataSeriesPoint(IQModelPlot parent, int capacity)
            : base(parent, new QCircularBufferPoint(capacity))
        {}

        public new QCircularBufferPoint Points
        {
            get { return (QCircularBufferPoint)base.Points; }
            internal set { base.Points = value; }
        }

        public new QCircularBufferColor Colors
        {
            get { return (QCircularBufferColor)base.Colors; }
            internal set { base.Colors = value; }
        }

        public new QModelTextureCoordinates TextureCoordinates
        {
            get { return (QModelTextureCoordinates)base.TextureCoordinates; }
            internal set { base.TextureCoordinates = value; }
        }

        public void Add(float x, float y)
        {
            Points.Add(x, y);
        }

        public void Add(pointf pt)
        {
            Points.Add(pt);
        }

        /// <summary>
        /// The texture coordinate goes in first and the point last, so whatever reacts to an update
        /// from Points already sees the matching entry. TextureCoordinates must be set, or this
        /// throws.
        /// </summary>
        public void Add(float x, float y, float u, float v)
        {
            TextureCoordinates.Points.AddSilently(new QPoint(u, v));
            Points.Add(x, y);
        }

        public void Add(pointf pt, pointf ptTexture)
        {
            TextureCoordinates.Points.AddSilently(ptTexture);
            Points.Add(pt);
        }

        /// <summary>
        /// Side entries are added before the point, in the same order as the texture overloads, so
        /// every buffer stays one entry per point.
        /// </summary>
        public void Add(float x, float y, float u, float v, QColor color)
        {
            TextureCoordinates.Points.AddSilently(new QPoint(u, v));
            Colors.AddSilently(color);
            Points.Add(x, y);
        }

        public void Add(pointf pt, pointf ptTexture, QColor color)
        {
            TextureCoordinates.Points.AddSilently(ptTexture);
            Colors.AddSilently(color);
            Points.Add(pt);
        }

        public void Add(float x, float y, QColor color)
        {
            Colors.AddSilently(color);
            Points.Add(x, y);
        }

        public void Add(pointf pt, QColor color)
        {
            Colors.AddSilently(color);
            Points.Add(pt);
        }

        public pointf Remove()
        {
            return Points.Remove();
        }

        /// <summary>
        /// Dequeues from each side buffer in the same order the Add overloads fill them, so the
        /// returned values belong to the removed point.
        /// </summary>
        public pointf Remove(out pointf textureCoordinate)
        {
            textureCoordinate = new pointf(TextureCoordinates.Points.DequeueSilently());
            return Points.Remove();
        }

        public pointf Remove(out pointf textureCoordinate, out QColor color)
        {
            textureCoordinate = new pointf(TextureCoordinates.Points.DequeueSilently());
            color = Colors.DequeueSilently();
            return Points.Remove();
        }

        public pointf Remove(out QColor color)
        {
            color = Colors.DequeueSilently();
            return Points.Remove();
        }

        public void Add(vectorf x, vectorf y)
        {
            Points.Add(x, y);
        }

        public void Add(vectorf x, vectorf y, colors color)
        {
            Colors.AddSilently(color);
            Points.Add(x, y);
        }

        public void Add(matrixf data)
        {
            Points.Add(data);
        }

        public void Add(matrixf data, colors color)
        {
            Colors.AddSilently(color);
            Points.Add(data);
        }

        /// <summary>
        /// The null-conditional is needed because TextureCoordinates stays null unless assigned.
        /// The side buffers are cleared before the points.
        /// </summary>
        public override void Clear()
        {
            TextureCoordinates?.Points.Clear();
            Colors.ClearSilently();
            base.Clear();
        }

        /// <summary>
        /// The scratch array is kept between calls and allocated once at the buffer's capacity when
        /// first needed.
        /// </summary>
        private QPoint[] array;

        internal void GetRange(QAxisRangeMode xMode, QAxisRangeMode yMode, out QAxisRange xRange, out QAxisRange yRange, QAxisRange xBounds = default(QAxisRange), QAxisRange yBounds = default(QAxisRange))
        {
            if (array == null) {
                array = new QPoint[Points.Capacity];
            }
            // Works on a snapshot so the scan sees a fixed set of points and count, both taken
            // under the buffer's lock.
            int count;
            Points.Lock();
            try {
                count = Points.Count;
                Points.CopyUnlockedTo(array, 0);
            } finally {
                Points.Unlock();
            }

            // Any mode other than MostRecent or MinMax, or an empty buffer, returns default
            // ranges.
            xRange = default(QAxisRange);
            yRange = default(QAxisRange);

            if (count > 0) {
                // Calculate X
                var min = 0.0f;
                var max = 0.0f;
                switch (xMode) {
                    // MostRecent gives a zero-width range at the last copied element.
                    case QAxisRangeMode.MostRecent:
                        max = min = array[count - 1].X;
                        xRange = new QAxisRange(min, max);
                        break;
                    case QAxisRangeMode.MinMax:
                        min = float.MaxValue;
                        max = float.MinValue;
                        for (int n = 0; n < count; n++) {
                            // When yBounds is valid, only points whose Y lies inside it count
                            // toward the X range. For example, with yBounds [0,1] and points
                            // (2,0.5), (9,3), (4,0.8), the point at X=9 is skipped and xRange
                            // becomes [2,4].
                            if (yBounds.IsValid && (array[n].Y < yBounds.Min || array[n].Y > yBounds.Max)) {
                                continue;
                            }

                            var x = array[n].X;
                            if (x < min) {
                                min = x;
                            }
                            if (x > max) {
                                max = x;
                            }
                        }
                        // If every point was filtered out, min stays float.MaxValue and max stays
                        // float.MinValue, so min > max and xRange stays default.
                        if (min <= max) {
                            xRange = new QAxisRange(min, max);
                        }
                        break;
                }

                // Calculate Y
                switch (yMode) {
                    case QAxisRangeMode.MostRecent:
                        max = min = array[count - 1].Y;
                        yRange = new QAxisRange(min, max);
                        break;
                    case QAxisRangeMode.MinMax:
                        min = float.MaxValue;
                        max = float.MinValue;
                        for (int n = 0; n < count; n++) {
                            // Mirrors the X scan: when xBounds is valid, only points whose X lies
                            // inside it count toward the Y range.
                            if (xBounds.IsValid && (array[n].X < xBounds.Min || array[n].X > xBounds.Max)) {
                                continue;
                            }

                            var y = array[n].Y;
                            if (y < min) {
                                min = y;
                            }
                            if (y > max) {
                                max = y;
                            }
                        }
                        if (min <= max) {
                            yRange = new QAxisRange(min, max);
                        }
                        break;
                }
            }
        }
    }
}
