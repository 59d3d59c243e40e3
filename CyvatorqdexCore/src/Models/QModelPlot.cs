/*
 * Holds a two-axis plot model: it owns an X and a Y axis, the data series and the textures added
 * as children, and a transform that maps the visible axis bounds into a normalized drawing space.
 * Draw is the hub. It recomputes the axis ranges from the data series (after Reset, only the
 * transform) and then raises OnDraw, and both Invalidate and every child's OnUpdated lead into it.
 * Pan, Tap and Zoom gestures switch the plot into manual mode and set the axis ranges directly,
 * while ComputeAxesRanges autoscales them from the series when the axis scaling allows it. The
 * cached previous bounds decide whether the transform is rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Scripting;
using Cyvator.qdex.Core.Style;
using Math = System.Math;

namespace Cyvator.qdex.Core.Models
{
	public class QModelPlot : QModelGroup, IQModelPlot
	{
		#region Implementation

		/// <summary>
		/// Set by Reset so the next Draw that has a handler skips autoscaling and only rebuilds the
		/// transform from the axes' current ranges. Draw clears it.
		/// </summary>
		private bool reset;

		#endregion


		#region Data

		private float aspectRatio;
		private QTransform transform;
		/// <summary>
		/// Bounds last used to build the transform, in log10 units for logarithmic axes. Setting
		/// minXOld to NaN forces a rebuild, because NaN never compares equal to anything.
		/// </summary>
		private float minXOld, maxXOld, minYOld, maxYOld;
		private string title;
		private Action titleChangedAction;
		private string subtitle;
		private Action subtitleChangedAction;
		private bool manual;
		/// <summary>
		/// Snapshot taken when manual mode starts. QTransform is a struct, so this is a copy, and
		/// it is written back when manual mode ends.
		/// </summary>
		private QTransform manualTransform;
		protected static readonly double Log10 = Math.Log(10);

		#endregion


		#region Constructors

		public QModelPlot() { Initialize(QPlotDefaults.Instance); }

		public QModelPlot(IQModel parent) : this(parent, QPlotDefaults.Instance) { }

		public QModelPlot(IQModel parent, IQPlotDefaults defaults) : base(parent) => Initialize(defaults);

		/// <summary>
		/// Both constructors come here. The transform starts as the identity. The title and
		/// subtitle lambdas read the fields when they are invoked, not when they are created. The
		/// axes go through AddChild, which sets XAxis and YAxis and subscribes Invalidate to their
		/// updates.
		/// </summary>
		private void Initialize(IQPlotDefaults defaults)
		{
			FramesPerSecond = DefaultFramesPerSecond;
			PanMode = defaults.PanMode;
			TapMode = defaults.TapMode;
			ZoomMode = defaults.ZoomMode;
			transform = new QTransform
			{
				OffsetX = 0,
				OffsetY = 0,
				ScaleX = 1,
				ScaleY = 1
			};
			aspectRatio = Style.GetStyle(QStyleKey.AspectRatio, DefaultAspectRatio);

			titleChangedAction = () => { OnTitleChanged?.Invoke(title); };
			subtitleChangedAction = () => { OnSubtitleChanged?.Invoke(subtitle); };

			var xAxis = new QModelAxis(this, QAxisDimension.X, defaults.X);
			var yAxis = new QModelAxis(this, QAxisDimension.Y, defaults.Y);
			xAxis.Style.AddLinkToStyles(QStyleKey.Axes, false);
			yAxis.Style.AddLinkToStyles(QStyleKey.Axes, false);

			AddChild(xAxis);
			AddChild(yAxis);
		}

		#endregion


		#region Functions

		public override void StyleChanged()
		{
			aspectRatio = Style.GetStyle(QStyleKey.AspectRatio, DefaultAspectRatio);
			// ScaleX depends on the ratio, so the next ComputeTransformParameters rebuilds it.
			minXOld = float.NaN;
			base.StyleChanged();
		}


		public event EventHandler<QPlotEventArgs> OnDraw;
		/// <summary>
		/// Does nothing unless OnDraw has a subscriber, so no ranges or transform are computed
		/// while nobody draws. The handler is copied to a local so an unsubscribe between the check
		/// and the call cannot null it. ComputeAxesRanges itself ends by rebuilding the transform.
		/// </summary>
		public void Draw(object sender = null, QPlotEventArgs e = null)
		{
			var handler = OnDraw;
			if (handler != null)
			{
				if (reset)
				{
					reset = false;
					ComputeTransformParameters();
				}
				else
					ComputeAxesRanges();
				handler(sender, e);
			}
		}

		public bool Manual
		{
			get => manual;
			set
			{
				if (value != manual)
				{
					manual = value;

					if (value)
						manualTransform = transform;
					else
					{
						transform = manualTransform;
						minXOld = float.NaN;
					}

					// Non-short-circuit OR: replacing it with || would skip the Y axis whenever
					// the X axis changed. Leaving manual always redraws, so the restored transform
					// is recomputed even when neither axis had its range saved.
					if (XAxis.SetManualSilently(value) | YAxis.SetManualSilently(value) | !value)
						Invalidate();
				}
			}
		}

		public event QValueChangedHandler<QPan> OnPan;
		public event QValueChangedHandler<float, float> OnTap;
		public event QValueChangedHandler<float, float> OnZoom;

		/// <summary>
		/// Ranges are computed from the bounds captured when the pan starts, not from the current
		/// ones, so each event applies the total offset since the start. Linear example: range
		/// [0,10] and a drag from 0.2 to 0.3 give c = 1 and a new range of [-1,9]. Log example:
		/// range [1,100] and Start.X - Current.X = -0.1 give c = 10^(2*-0.1) ≈ 0.631 and a new
		/// range of [0.631,63.1].
		/// </summary>
		public void Pan(QPan pan)
		{
			#region Customize this function as needed.

			switch (PanMode)
			{
				case QGestureMode.Disabled:
					return;
				case QGestureMode.Custom:
					OnPan?.Invoke(pan);
					return;
				case QGestureMode.Enabled:
					Manual = true;
					if (pan.IsStart)
					{
						xAxisRange = new QAxisRange((float)XAxis.Min, (float)XAxis.Max);
						yAxisRange = new QAxisRange((float)YAxis.Min, (float)YAxis.Max);
					}
					double newMin, newMax, c;
					if (XAxis.Type == QAxisType.Logarithmic)
					{
						c = Math.Pow(10, Math.Log10(xAxisRange.Max / xAxisRange.Min) * (pan.Start.X - pan.Current.X));
						newMin = c * xAxisRange.Min;
						newMax = c * xAxisRange.Max;
					}
					else
					{
						c = (pan.Current.X - pan.Start.X) * (xAxisRange.Max - xAxisRange.Min);
						newMin = xAxisRange.Min - c;
						newMax = xAxisRange.Max - c;
					}
					// ScaleX is aspectRatio*2 divided by the width, so capping the width at
					// (aspectRatio*2)/MinNormalFloat keeps ScaleX from dropping below the smallest
					// normal float. Y uses 2/MinNormalFloat because ScaleY is 2 divided by the
					// width.
					EnforceMaximumRange((aspectRatio * 2f) / MinNormalFloat, ref newMin, ref newMax);
					XAxis.SetRange(newMin, newMax);
					if (YAxis.Type == QAxisType.Logarithmic)
					{
						c = Math.Pow(10, Math.Log10(yAxisRange.Max / yAxisRange.Min) * (pan.Start.Y - pan.Current.Y));
						newMin = c * yAxisRange.Min;
						newMax = c * yAxisRange.Max;
					}
					else
					{
						c = (pan.Current.Y - pan.Start.Y) * (yAxisRange.Max - yAxisRange.Min);
						newMin = yAxisRange.Min - c;
						newMax = yAxisRange.Max - c;
					}
					EnforceMaximumRange(2 / MinNormalFloat, ref newMin, ref newMax);
					YAxis.SetRange(newMin, newMax);
					break;
			}

			#endregion
		}

		/// <summary>
		/// In Enabled mode a tap toggles manual mode. Leaving manual mode restores the transform
		/// saved when it was entered.
		/// </summary>
		public void Tap(float x, float y)
		{
			switch (TapMode)
			{
				case QGestureMode.Disabled:
					return;
				case QGestureMode.Enabled:
					Manual = !Manual;
					return;
				case QGestureMode.Custom:
					OnTap?.Invoke(x, y);
					return;
			}
		}

		/// <summary>
		/// x and y are factors where 1 means no change. After the decrement, a zero axis is
		/// skipped. Each side moves inward by that fraction of the width: [0,10] with 1.1 gives c =
		/// 1 and [1,9], while 0.9 gives [-1,11]. Factors above 1.5 would cross the bounds, so the
		/// range collapses to its midpoint. For example, 2 gives min 10 and max 0, which both
		/// become 5. Log axes do the same on log10 bounds and collapse to the geometric mean.
		/// </summary>
		public void Zoom(float x, float y)
		{
			#region Customize this function as needed.

			switch (ZoomMode)
			{
				case QGestureMode.Disabled:
					return;
				case QGestureMode.Custom:
					OnZoom?.Invoke(x, y);
					XAxis.Gridlines.Invalidate();
					YAxis.Gridlines.Invalidate();
					return;
				case QGestureMode.Enabled:
					x--;
					y--;
					Manual = true;
					if (x.IsNotZero())
					{
						double newMin = XAxis.Min;
						double newMax = XAxis.Max;
						if (XAxis.Type == QAxisType.Logarithmic)
						{
							var c = x * Math.Log10((newMax / newMin));
							newMin = Math.Pow(10, Math.Log10(newMin) + c);
							newMax = Math.Pow(10, Math.Log10(newMax) - c);
							if (newMin > newMax)
								newMin = newMax = Math.Sqrt(newMax * newMin);
						}
						else
						{
							var c = x * (newMax - newMin);
							newMin += c;
							newMax -= c;
							if (newMin > newMax)
								newMin = newMax = (newMax + newMin) /2;
						}
						EnforceMaximumRange((aspectRatio * 2f) / MinNormalFloat, ref newMin, ref newMax);
						XAxis.SetRange(newMin, newMax);
					}
					if (y.IsNotZero())
					{
						double newMin = YAxis.Min;
						double newMax = YAxis.Max;
						if (YAxis.Type == QAxisType.Logarithmic)
						{
							var c = y * Math.Log10((newMax / newMin));
							newMin = Math.Pow(10, Math.Log10(newMin) + c);
							newMax = Math.Pow(10, Math.Log10(newMax) - c);
							if (newMin > newMax)
								newMin = newMax = Math.Sqrt(newMax * newMin);
						}
						else
						{
							var c = y * (newMax - newMin);
							newMin += c;
							newMax -= c;

							if (newMin > newMax)
								newMin = newMax = (newMax + newMin)/2;
						}
						EnforceMaximumRange(2 / MinNormalFloat, ref newMin, ref newMax);
						YAxis.SetRange(newMin, newMax);
					}
					XAxis.Gridlines.Invalidate();
					YAxis.Gridlines.Invalidate();
					break;
			}

			#endregion
		}

		/// <summary>
		/// Applies one axis's scaling mode to min/max, the current bounds, given ranges, the data
		/// extent. GrowOnly only widens. GrowAndShrink adopts the extent only when it is valid; the
		/// inverted MaxValue/MinValue seed fails that test when no series contributed.
		/// LockAspectRatio centres a window of width aspectRange on the data. Only Scope and
		/// StripChart return true: their window keeps its width and slides.
		/// </summary>
		private bool ComputeAxisRange(QAxisScaling scaling, QAxisRange ranges, ref double min, ref double max, double aspectRange)
		{
			bool bRange = false;
			switch (scaling)
			{
				case QAxisScaling.GrowOnly:
					if (ranges.Min < min)
						min = ranges.Min;
					if (ranges.Max > max)
						max = ranges.Max;
					break;
				case QAxisScaling.GrowAndShrink:
					if (ranges.Min <= ranges.Max)
					{
						min = ranges.Min;
						max = ranges.Max;
					}
					break;
				case QAxisScaling.Scope:
					{
						bRange = true;
						var range = max - min;
						if (range > 0)
						{
							double delta;
							// Scope jumps the window: for window [0,10] and data [3,12], delta is
							// 3, giving [3,13], so the window's start meets the data's start.
							if (ranges.Max >= max)
								delta = ranges.Min - min;
							else if (ranges.Min < min)
								delta = ranges.Max - max;
							else
								delta = 0;
							max += delta;
							min += delta;
						}
					}
					break;
				case QAxisScaling.StripChart:
					{
						bRange = true;
						var range = max - min;
						if (range > 0)
						{
							double delta;
							// StripChart slides just far enough: for window [0,10] and data
							// [3,12], delta is 2, giving [2,12], so the newest data sits at the
							// edge.
							if (ranges.Max > max)
								delta = ranges.Max - max;
							else if (ranges.Min < min)
								delta = ranges.Min - min;
							else
								delta = 0;
							max += delta;
							min += delta;
						}
					}
					break;
				case QAxisScaling.LockAspectRatio:
					{
						var center = (ranges.Min + ranges.Max) / 2;
						var size = aspectRange / 2;
						min = center - size;
						max = center + size;
						break;
					}
				default:
					throw new NotImplementedException($"Scaling mode {scaling} has not been implemented for this axis yet.");
				case QAxisScaling.Fixed:
				case QAxisScaling.None:
					break;
			}
			return bRange;
		}

		/// <summary>
		/// Shrinks a range that has reached the threshold symmetrically to exactly the threshold.
		/// Narrower ranges and NaN bounds fail the comparison and are left unchanged.
		/// </summary>
		private void EnforceMaximumRange(double threshold, ref double min, ref double max)
		{
			if (max - min >= threshold)
			{
				var c = (max + min) / 2;
				max = c + threshold /2;
				min = c - threshold / 2;
			}
		}

		public void ComputeAxesRanges()
		{
			if (DataSeries != null && DataSeries.Count > 0)
			{
				// Relies on the enum order: scalings at or below Fixed do not autoscale, and the
				// range mode is chosen from the same order.
				if (XAxis.Scaling > QAxisScaling.Fixed || YAxis.Scaling > QAxisScaling.Fixed)
				{
					// Seeded inverted, so the first valid series extent replaces both ends.
					QAxisRange xRanges = new QAxisRange(float.MaxValue, float.MinValue);
					QAxisRange yRanges = new QAxisRange(float.MaxValue, float.MinValue);
					QAxisRange x, y;
					double xMin = XAxis.Min;
					double xMax = XAxis.Max;
					double yMin = YAxis.Min;
					double yMax = YAxis.Max;
					QAxisRangeMode xRangeMode = XAxis.Scaling <= QAxisScaling.Fixed ? QAxisRangeMode.None :
						XAxis.Scaling <= QAxisScaling.GrowOnly ? QAxisRangeMode.MostRecent
						: QAxisRangeMode.MinMax;
					QAxisRangeMode yRangeMode = YAxis.Scaling <= QAxisScaling.Fixed ? QAxisRangeMode.None :
						YAxis.Scaling <= QAxisScaling.GrowOnly ? QAxisRangeMode.MostRecent
						: QAxisRangeMode.MinMax;
					for (var i = 0; i < DataSeries.Count; i++)
					{
						var dataSeries = DataSeries[i];
						if (!dataSeries.IgnoreForAutoscaling)
						{
							dataSeries.GetRange(xRangeMode, yRangeMode, out x, out y);
							if (x.IsValid)
							{
								if (x.Min < xRanges.Min)
									xRanges.Min = x.Min;
								if (x.Max > xRanges.Max)
									xRanges.Max = x.Max;
							}
							if (y.IsValid)
							{
								if (y.Min < yRanges.Min)
									yRanges.Min = y.Min;
								if (y.Max > yRanges.Max)
									yRanges.Max = y.Max;
							}
						}
					}
					// With both axes locked, the narrower dimension is widened about its centre to
					// match the aspect ratio. For aspect 0.75, x [0,4] and y [0,1]: 4*0.75 = 3 is
					// not below 1, so the height becomes 3 and y becomes [-1,2].
					if (XAxis.Scaling == QAxisScaling.LockAspectRatio && YAxis.Scaling == QAxisScaling.LockAspectRatio)
					{
						xMin = xRanges.Min;
						xMax = xRanges.Max;
						yMin = yRanges.Min;
						yMax = yRanges.Max;
						double xm = xMax - xMin;
						double ym = yMax - yMin;
						if (xm * aspectRatio < ym)
						{
							var cy = xMin + xm / 2;
							xm = ym / aspectRatio;
							xMin = cy - xm / 2;
							xMax = cy + xm / 2;
						}
						else
						{
							var cy = yMin + ym / 2;
							ym = xm * aspectRatio;
							yMin = cy - ym / 2;
							yMax = cy + ym / 2;
						}
					}
					else
					{
						// Y is resolved first when Y slides or X locks to Y, unless X slides or Y
						// locks. The axis resolved first is final. If it slides, the other axis's
						// extent is collected again with only the data inside that window passed
						// to GetRange. The second axis's locked width then comes from the first
						// axis's final span.
						if ((YAxis.Scaling == QAxisScaling.Scope || YAxis.Scaling == QAxisScaling.StripChart || XAxis.Scaling == QAxisScaling.LockAspectRatio)
							&& (XAxis.Scaling != QAxisScaling.Scope && XAxis.Scaling != QAxisScaling.StripChart && YAxis.Scaling != QAxisScaling.LockAspectRatio))
						{
							if (ComputeAxisRange(YAxis.Scaling, yRanges, ref yMin, ref yMax, (xMax - xMin) * aspectRatio))
							{
								var yr = new QAxisRange((float)yMin, (float)yMax);
								xRanges.Min = float.MaxValue;
								xRanges.Max = float.MinValue;
								for (var i = 0; i < DataSeries.Count; i++)
								{
									var dataSeries = DataSeries[i];
									if (!dataSeries.IgnoreForAutoscaling)
									{
										dataSeries.GetRange(xRangeMode, yRangeMode, out x, out y, default(QAxisRange), yr);
										if (x.IsValid)
										{
											if (x.Min < xRanges.Min)
												xRanges.Min = x.Min;
											if (x.Max > xRanges.Max)
												xRanges.Max = x.Max;
										}
									}
								}
							}
							ComputeAxisRange(XAxis.Scaling, xRanges, ref xMin, ref xMax, (yMax - yMin) / aspectRatio);
						}
						else {
							if (ComputeAxisRange(XAxis.Scaling, xRanges, ref xMin, ref xMax, (yMax - yMin) / aspectRatio))
							{
								var xr = new QAxisRange((float)xMin, (float)xMax);
								yRanges.Min = float.MaxValue;
								yRanges.Max = float.MinValue;
								for (var i = 0; i < DataSeries.Count; i++)
								{
									var dataSeries = DataSeries[i];
									if (!dataSeries.IgnoreForAutoscaling)
									{
										dataSeries.GetRange(xRangeMode, yRangeMode, out x, out y, xr);
										if (y.IsValid)
										{
											if (y.Min < yRanges.Min)
												yRanges.Min = y.Min;
											if (y.Max > yRanges.Max)
												yRanges.Max = y.Max;
										}
									}
								}
							}
							ComputeAxisRange(YAxis.Scaling, yRanges, ref yMin, ref yMax, (xMax - xMin) * aspectRatio);
						}
					}
					EnforceMaximumRange((aspectRatio * 2d) / MinNormalFloat, ref xMin, ref xMax);
					EnforceMaximumRange(2 / MinNormalFloat, ref yMin, ref yMax);
					// A NaN or inverted result is not applied. Log axes are rounded outward to
					// whole decades: 3..450 becomes 1..1000.
					if (!double.IsNaN(xMin) && !double.IsNaN(xMax) && xMin <= xMax)
					{
						if (XAxis.Type == QAxisType.Logarithmic)
						{
							xMin = ConvertToLogarithmicMin(xMin);
							xMax = ConvertToLogarithmicMax(xMax);
						}
						XAxis.SetRangeSilent(xMin, xMax);
					}
					if (!double.IsNaN(yMin) && !double.IsNaN(yMax) && yMin <= yMax)
					{
						if (YAxis.Type == QAxisType.Logarithmic)
						{
							yMin = ConvertToLogarithmicMin(yMin);
							yMax = ConvertToLogarithmicMax(yMax);
						}
						YAxis.SetRangeSilent(yMin, yMax);
					}
				}
			}
			// Runs even when no autoscaling happened, so manual range changes still reach the
			// transform.
			ComputeTransformParameters();
		}

		/// <summary>
		/// When applied as (v + Offset) * Scale, the X bounds map onto ±aspectRatio and the Y
		/// bounds onto ±1. For example, x [0,10] with aspect 0.75 gives OffsetX -5 and ScaleX 0.15,
		/// so 10 maps to 0.75. Log axes use log10 bounds, so [1,1000] becomes [0,3].
		/// </summary>
		public void ComputeTransformParameters()
		{
			#region Customize this function as needed.

			if (XAxis == null)
				throw new ArgumentNullException(nameof(XAxis));

			if (YAxis == null)
				throw new ArgumentNullException(nameof(YAxis));

			float minX, maxX;
			if (XAxis.Type == QAxisType.Logarithmic)
			{
				minX = (float)Math.Log10(XAxis.Min);
				maxX = (float)Math.Log10(XAxis.Max);
			}
			else {
				minX = (float)XAxis.Min;
				maxX = (float)XAxis.Max;
			}

			float minY, maxY;
			if (YAxis.Type == QAxisType.Logarithmic)
			{
				minY = (float)Math.Log10(YAxis.Min);
				maxY = (float)Math.Log10(YAxis.Max);
			}
			else {
				minY = (float)YAxis.Min;
				maxY = (float)YAxis.Max;
			}

			// The transform is recomputed only when the visible bounds change, or after
			// StyleChanged, which may change the aspect ratio.
			if (minX != minXOld || minY != minYOld || maxX != maxXOld || maxY != maxYOld) {
				transform.OffsetX = -(maxX + minX) / 2;
				transform.ScaleX = aspectRatio * 2 / (maxX - minX);
				transform.OffsetY = -(maxY + minY) / 2;
				transform.ScaleY = 2 / (maxY - minY);

				minXOld = minX;
				minYOld = minY;
				maxXOld = maxX;
				maxYOld = maxY;
			}

			#endregion
		}

		/// <summary>
		/// Children that are not plot elements are ignored. Unsupported element types throw before
		/// they are subscribed or added. Each accepted element's OnUpdated drives Invalidate, so
		/// any element update redraws the plot immediately.
		/// </summary>
		public override void AddChild(IQModel child)
		{
			if (child is IQModelPlotElement modelPlotElement) {
				if (modelPlotElement is IQModelAxis modelAxis)
					AddChildModelAxis(modelAxis);
				else if (modelPlotElement is QModelDataSeriesPoint modelDataSeries)
					AddChildModelDataSeries(modelDataSeries);
				else if (modelPlotElement is QModelTexture texture)
					AddChildModelTexture(texture);
				else
					throw new QException($"Support for {child.GetType()} type of {nameof(IQModelPlotElement)} has not been added yet.");
				modelPlotElement.OnUpdated += Invalidate;
				base.AddChild(modelPlotElement);
			}
		}

		public void Invalidate(object sender = null, QPlotEventArgs e = null) => Draw(sender, e);

		/// <summary>
		/// Every child is cast to a plot element and reset. Invalidate then draws at once; without
		/// an OnDraw subscriber the reset flag stays set until a later Draw that has one.
		/// </summary>
		public void Reset() {
			Children.Cast<IQModelPlotElement>().ForEach(e => e.Reset());
			reset = true;
			Invalidate();
		}

		#endregion


		#region Implementation

		/// <summary>
		/// Rounds down to a power of ten: 3 gives 10^0 = 1.
		/// </summary>
		private double ConvertToLogarithmicMin(double min)
		{
			var c = Math.Floor(Math.Log10(min));
			return Math.Pow(10, c);
		}

		/// <summary>
		/// Rounds up to a power of ten: 450 gives 10^3 = 1000.
		/// </summary>
		private double ConvertToLogarithmicMax(double max)
		{
			var c = Math.Ceiling(Math.Log10(max));
			return Math.Pow(10, c);
		}

		/// <summary>
		/// A replaced axis is unsubscribed and removed, so its updates stop redrawing this plot.
		/// The new axis is subscribed and added afterwards by AddChild.
		/// </summary>
		private void AddChildModelAxis(IQModelAxis axis)
		{
			if (axis == null)
				throw new ArgumentNullException(nameof(axis));

			switch (axis.Dimension)
			{
				case QAxisDimension.X:
					if (XAxis != null)
					{
						XAxis.OnUpdated -= Invalidate;
						children.Remove(XAxis);
					}
					XAxis = axis;
					break;
				case QAxisDimension.Y:
					if (YAxis != null)
					{
						YAxis.OnUpdated -= Invalidate;
						children.Remove(YAxis);
					}
					YAxis = axis;
					break;
				default:
					throw new QException($"Unsupported axis dimension: {axis.Dimension}");
			}
		}

		/// <summary>
		/// Both lists stay null until the first series arrives. Series is constructed from
		/// DataSeries only then, and later series are added to DataSeries.
		/// </summary>
		private void AddChildModelDataSeries(QModelDataSeriesPoint series)
		{
			if (DataSeries == null) {
				DataSeries = new List<QModelDataSeriesPoint>();
				Series = new QList<QModelDataSeriesPoint>(DataSeries);
			}
			DataSeries.Add(series);
		}

		/// <summary>
		/// Textures returns null until the first texture is added.
		/// </summary>
		private void AddChildModelTexture(QModelTexture texture)
		{
			if (textures == null)
			{
				textures = new List<IQModelTexture>();
			}
			textures.Add(texture);
		}
		#endregion
		
		#region Data

		public float AspectRatio => aspectRatio;
		public float OffsetX => transform.OffsetX;
		public float OffsetY => transform.OffsetY;
		public float ScaleX => transform.ScaleX;
		public float ScaleY => transform.ScaleY;
		public IQModelAxis XAxis { get; private set; }
		IQAxis IQPlot.XAxis => XAxis;
		public IQModelAxis YAxis { get; private set; }
		IQAxis IQPlot.YAxis => YAxis;
		private const float DEFAULT_PADDING_PERCENTAGE = .1f;
		/// <summary>
		/// Smallest positive normal float (2^-126), used to derive the width caps.
		/// </summary>
		private const float MinNormalFloat = 1.17549435E-38f;
		public float FramesPerSecond { get; internal set; }

		public const float DefaultFramesPerSecond = 60;
		public const float DefaultAspectRatio = .75f;

		/// <summary>
		/// The event is raised only when the value actually changes and a subscriber exists.
		/// </summary>
		public string Title
		{
			get => title;
			set
			{
				if (value != title)
				{
					title = value;
					if (OnTitleChanged != null) {
						DoPropertyEvent(titleChangedAction, null, nameof(Title));
					}
				}
			}
		}
		public event QValueChangedHandler<string> OnTitleChanged;

		public void TitleChanged(string text)
		{
			Title = text;
		}

		public string Subtitle
		{
			get => subtitle;
			set
			{
				if (value != subtitle)
				{
					subtitle = value;

					if (OnSubtitleChanged != null) {
						DoPropertyEvent(subtitleChangedAction, null, nameof(Subtitle));
					}
				}
			}
		}
		public event QValueChangedHandler<string> OnSubtitleChanged;

		public void SubtitleChanged(string text)
		{
			Subtitle = text;
		}

		public QAxesType Type { get; set; }

		public IQModelLegend Legend { get; set; }

		public IList<QModelDataSeriesPoint> DataSeries { get; private set; }

		[QScriptable] public QList<QModelDataSeriesPoint> Series { get; private set; }

		public QGestureMode PanMode { get; set; }
		public QGestureMode TapMode { get; set; }
		public QGestureMode ZoomMode { get; set; }

		private IList<IQModelTexture> textures;
		public IList<IQModelTexture> Textures => textures;

		/// <summary>
		/// Axis bounds captured at the start of a pan, the base for every later Pan event in that
		/// drag.
		/// </summary>
		private QAxisRange xAxisRange;
		private QAxisRange yAxisRange;
		/// <summary>
		/// A value type, so assignment copies it. Manual relies on this for its snapshot.
		/// </summary>
		private struct QTransform
		{
			public float OffsetX;
			public float OffsetY;
			public float ScaleX;
			public float ScaleY;
		}

		#endregion
	}
}
