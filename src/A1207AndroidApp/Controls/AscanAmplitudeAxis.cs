using System.Collections.Generic;

using A1207AndroidApp.Utils;

using OxyPlot.Axes;

namespace A1207AndroidApp.Controls
{
	public class AscanAmplitudeAxis : LinearAxis
	{
		//------------------------------------------------------------
		// Constructor
		//------------------------------------------------------------

		public AscanAmplitudeAxis()
		{
			UpdateLimits();
		}


		//------------------------------------------------------------
		// Public
		//------------------------------------------------------------

		// These are updated when rectified mode is changed
		// In Rectified mode axis changes accordingly

		public static int Max
		{
			get{ return	100; }
		}


		public static int Min
		{
			// Rectified signal is non-negative, so the axis spans 0 to 100. Otherwise it spans
			// -100 to 100.
			get{ return	AppSettings.AscanRectified ? 0 : -100; }
		}



		public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
		{
			bool	isRect		= AppSettings.AscanRectified;
			// Both ranges give a 20-unit tick spacing: 100/5 and 200/10.
			float	majorCount	= isRect ? 5 : 10;

			majorTickValues		= CreateTickValues(ActualMinimum, ActualMaximum, (ActualMaximum - ActualMinimum) / majorCount, 1000);
			minorTickValues		= new List<double>();
			majorLabelValues	= new List<double>();

			// Only the zero line is labelled, in non-rectified mode.
			if(!isRect)
				majorLabelValues.Add(0);
		}

		//------------------------------------------------------------

		// Sets min-max for Min and Max properties
		public void UpdateLimits()
		{
			// These will setup Minimum, Maximum, AbsoluteMinimum, AbsoluteMaximum
			// These are updated when rectified mode is changed

			int	max			= Max;
			int	min			= Min;

		  AbsoluteMaximum = max;
      AbsoluteMinimum = min;
      Maximum = max;
      Minimum = min;
		}
	}
}
