/*
 * Holds one plot axis's type, scaling, range, title and grid-line flags, and keeps the range valid
 * for its type before grid lines are computed from it. The constructor copies an IQAxisDefaults,
 * snapshots it through SetDefaults for a later Reset, builds linear or logarithmic grid lines to
 * match the type, and then passes the initial range through SetRange. SetRangeSilent repairs NaN,
 * out-of-order, out-of-float and near-empty ranges, stores the result, recalculates Gridlines and
 * raises at most one alert per stored range. Manual mode saves the range and scaling and sets
 * scaling to None, which makes SetRange ignore calls until it is turned off.
 */
using Cyvator.qdex.Core.Bindings;
using Cyvator.qdex.Core.Models;
using System;
using System.Linq;

namespace Cyvator.qdex.Core.Models
{
	public class QModelAxis : QModelPlotElement, IQModelAxis
	{
		/// <summary>
		/// The minimum range threshold
		/// </summary>
		private const float MINIMUM_RANGE_THRESHOLD = 1.17549435e-36f;

		public const double DefaultLinearMin = -1;
		
		public const double DefaultLinearMax = 1;

		public const double DefaultLogarithmicMin = 1e0;

		public const double DefaultLogarithmicMax = 10000;

		/// <summary>
		/// True if the range error has already been shown
		/// </summary>
		private bool rangeErrorShown = false;
		
		#region Title Methods

		private string title;
		public string Title
		{
			get { return title; }
			set {
				// The event is dispatched only when the text really changes and at least one
				// handler is attached; titleChangedAction reads the title field when it runs, so
				// handlers get the newest value.
				if( value != title ) {
					title = value;
					if( OnTitleChanged != null ) {
						DoPropertyEvent( titleChangedAction, null, nameof( Title ) );
					}
				}
			}
		}
		
		public event QValueChangedHandler< string > OnTitleChanged;
		
		public void TitleChanged( string text )
		{
			Title = text;
		}
		
		private Action titleChangedAction;

		#endregion
		
		#region Dimension Methods
		
		public QAxisDimension Dimension { get; private set; }

		#endregion

		#region Type Methods

		private double defaultMin;

		private double defaultMax;
		
		private QAxisType defaultType;

		private QAxisScaling defaultScaling;

		public QAxisType Type { get; private set; }

		public QAxisScaling Scaling
		{
			get { return scaling; }
			set
			{
				// Update runs only on a real change, unlike the two grid-line flags below, which
				// call it on every assignment.
				if (scaling != value)
				{
					scaling = value;
                    Update();
				}
			}
		}

		private QAxisScaling scaling;
        
		public QModelGridLines Gridlines { get; protected set; }

		/// <summary>
		/// The minimum axis value in [-3.40282E+38, 3.40282E+38]
		/// </summary>
		public double Min { get; private set; }

		/// <summary>
		/// The maximum axis value in [-3.40282E+38, 3.40282E+38].
		/// </summary>
		public double Max { get; private set; }

		private bool displayMajorGridLines;
		public bool DisplayMajorGridLines
		{
			get { return displayMajorGridLines; }
			set
			{
				displayMajorGridLines = value;
                Update();
			}
		}

		private bool displayMinorGridLines;
		public bool DisplayMinorGridLines
		{
			get { return displayMinorGridLines; }
			set
			{
				displayMinorGridLines = value;
                Update();
			}
		}
		
		#endregion
		
		#region Constructors

		public QModelAxis( IQModelPlot parent, QAxisDimension dimension, IQAxisDefaults defaults ) :
			base( parent )
		{
			if( parent == null )
				throw new ArgumentNullException( nameof( parent ) );
			
			if( defaults == null )
				throw new ArgumentNullException( nameof( defaults ) );
			
			this.Plot = parent;
			this.Dimension = dimension;
			this.Type = defaults.Type;
			this.Scaling = defaults.Scaling;
			this.Min = defaults.Min;
			this.Max = defaults.Max;
			this.DisplayMajorGridLines = defaults.DisplayMajorGridLines;
			this.DisplayMinorGridLines = defaults.DisplayMinorGridLines;
			titleChangedAction = () => OnTitleChanged?.Invoke( title );
			
			// SetDefaults has to run after the assignments above so that Reset restores the values
			// from defaults rather than the fields' initial zeros.
			SetDefaults();
			
			switch( defaults.Type )
			{
				case QAxisType.Linear:
					Gridlines = new QModelGridLinesLinear(this);
					break;
				case QAxisType.Logarithmic:
					Gridlines = new QModelGridLinesLogarithmic(this);
					break;
				default:
					throw new QException( string.Format( "The scale type {0} is not valid.", defaults.Type ) );
			}
			
			// If the default scaling is neither Automatic nor Fixed, SetRange does nothing here
			// and Min and Max stay exactly as copied.
			SetRange( Min, Max );
		}

		#endregion

		#region Range Methods
		
		public void SetRange( double min, double max )
		{
            // Any other scaling, including the None set by manual mode, makes this call a no-op.
            if (Scaling == QAxisScaling.Automatic || Scaling == QAxisScaling.Fixed)
            {
                SetRangeSilent(min, max);
                Update();
            }
		}

		public void SetRangeSilent( double min, double max )
		{
            string errorString = null;

            // Bound the parameters to their valid ranges!
            if (Type == QAxisType.Logarithmic)
            {
                // Because of the else-if, at most one bound is replaced per call; the min > max
                // check below still catches a pair that is out of order.
                if (double.IsNaN(min) || min <= 0)
                {
                    min = DefaultLogarithmicMin;
                    errorString = string.Format(CoreResources.PlotMinimumInvalid, Dimension);
                }
                else if (double.IsNaN(max) || max < 0)
                {
                    max = DefaultLogarithmicMax;
                    errorString = string.Format(CoreResources.PlotMaximumInvalid, Dimension);
                }
            }
            else
            {
                if (double.IsNaN(min))
                {
                    min = DefaultLinearMin;
                    errorString = string.Format(CoreResources.PlotMinimumInvalid, Dimension);
                }
                else if (double.IsNaN(max))
                {
                    max = DefaultLinearMax;
                    errorString = string.Format(CoreResources.PlotMaximumInvalid, Dimension);
                }
            }

            min = min.Bounded(float.MinValue, float.MaxValue);
            max = max.Bounded(float.MinValue, float.MaxValue);

            // An inverted pair is replaced as a whole by the type's defaults, e.g. linear (5, 2)
            // becomes (-1, 1).
            if (min > max)
            {
                if (Type == QAxisType.Logarithmic)
                {
                    min = DefaultLogarithmicMin;
                    max = DefaultLogarithmicMax;
                }
                else
                {
                    min = DefaultLinearMin;
                    max = DefaultLinearMax;
                }

                errorString = string.Format(CoreResources.PlotMinMaxInvalid, min, max, Dimension);
            }

            // Check the range!
            double threshold = 50 * (Math.Abs(max + min) * Math.Pow(2, -24));

            // The threshold grows with the midpoint's magnitude: for min = max = 1000 it is 50 *
            // 2000 * 2^-24 ≈ 0.00596, so the empty span widens to about 999.994 to 1000.006. The
            // floor gives a minimum spread when min + max is 0.
            if (threshold < MINIMUM_RANGE_THRESHOLD / 2)
                threshold = MINIMUM_RANGE_THRESHOLD / 2;

            if (Math.Abs(max - min) < 2 * threshold)
            {
                // Near float.MaxValue all the widening goes below min, and near float.MinValue all
                // of it goes above max.
                if (max + threshold >= float.MaxValue)
                {
                    min = min - (2 * threshold);
                }
                else if (min - threshold <= float.MinValue)
                {
                    max = max + (2 * threshold);
                }
                else
                {
                    max += threshold;
                    min -= threshold;
                }
            }

			// Check if the range has been changed by the error-prevention handlers from above (threshold, clamping)
			if( Min != min || Max != max ) {
				// The flag is cleared only when the stored range changes, so repeating the same
				// bad input leaves Min and Max unchanged and shows no second alert.
				Min = min;
				Max = max;
				
				// Don't display another error for this new range - it's been corrected!
				rangeErrorShown = false;
			}

            // Store the grid line values
            Gridlines?.Calculate(min, max);

            // Show any errors!
            if (errorString != null && !rangeErrorShown)
            {
                rangeErrorShown = true;
                QAlertService.Show(errorString);
            }
		}
		
		public void SetDefaults()
		{
			defaultMin = Min;
			defaultMax = Max;
			defaultType = Type;
			defaultScaling = Scaling;
		}
		
		private bool manual;
		public bool Manual
		{
			get { return manual; }
			set
			{
				// Update runs only when the mode actually flips; SetManualSilently can be called
				// directly to switch without it.
				if (SetManualSilently(value))
				{
                    Update();
				}
			}
		}
		
		private double manualMin;
		private double manualMax;
		private QAxisScaling manualScaling;
		public bool SetManualSilently(bool value)
		{
			if( value != manual ) {
				manual = value;
				if( value ) {
					manualMin = Min;
					manualMax = Max;
					manualScaling = Scaling;
					// The field is written instead of the property so no Update runs here, and
					// None makes SetRange ignore range requests while in manual mode.
					scaling = QAxisScaling.None;
				} else {
					// The saved range is restored directly, without SetRangeSilent's checks, and
					// grid lines are then recalculated for it.
					Min = manualMin;
					Max = manualMax;
					scaling = manualScaling;

                    // Update the grid lines
                    Gridlines?.Calculate(Min, Max);
				}

				return true;
			}
			
			return false;
		}
		
		# endregion

		public override void Reset()
		{
			// Restores the SetDefaults snapshot; the Scaling setter may call Update, while
			// SetRangeSilent revalidates and recalculates grid lines without calling Update.
			Min = defaultMin;
			Max = defaultMax;
			Type = defaultType;
			Scaling = defaultScaling;
			
			SetRangeSilent( Min, Max );
		}

		public override string ToString()
		{
			return string.Format(
				"[QModelAxis: Title = '{0}', Dimension = {1}, Type = {2}, Min = {3:F2}, Max = {4:F2}]",
				Title, Dimension, Type, Min, Max
				);
		}
	}
}
