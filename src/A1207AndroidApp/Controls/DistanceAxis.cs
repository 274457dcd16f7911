using System;
using System.Collections.Generic;

using A1207AndroidApp.Utils;

using OxyPlot.Axes;

namespace A1207AndroidApp.Controls
{
	/// <summary>
	/// Distance axis whose step comes from a fixed list of round values. The range ends are always
	/// labelled.
	/// </summary>
	public class DistanceAxis : LinearAxis
	{
		// Parameter, describing density of major ticks of distance axis
		// Min index of factor is 0, based max index of factor is 4

		public double[]	Factors
		{
			get;
			set; 
		}

		public DistanceAxis()
		{
			LabelFormatter	= d => MathHelper.FormatMeasureValue(d, AppSettings.Unit);
			Factors		= new double[]{0.24, 0.38, 0.52, 0.66, 1};	// set default factors 
		}


		// called always when Actual Range is changed. 
		public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
		{
			double  majorStep = CalcScaleStep(ActualMaximum - ActualMinimum);

			majorTickValues	= CreateTickValues(ActualMinimum, ActualMaximum, majorStep, 1000);			// 1000 - max count of ticks
			minorTickValues	= CreateTickValues(ActualMinimum, ActualMaximum, majorStep * 0.5, 1000);

			// The factor sets the minimum gap between an end label and its neighbour tick, as a
			// fraction of the step. Larger maxima use larger factors. Example: a max of 50 with
			// step 10 gives a gap of 0.38*10=3.8.
			double  factor = ActualMaximum < 10 ? Factors[0] : ActualMaximum < 100 ? Factors[1] : ActualMaximum < 1000 ? Factors[2] : ActualMaximum < 10000 ? Factors[3] : Factors[4];
			double  minDistance	= factor * majorStep;
			
			// If the edge tick is closer than minDistance, it is replaced by the edge value, so
			// the labels do not overlap. Example: ticks 10,20 with min 8.5 give a margin of 1.5,
			// so 10 is replaced by 8.5.
			if(!majorTickValues.Contains(ActualMinimum))
			{
				var minMargin = Math.Abs(majorTickValues[0] - ActualMinimum);
				if(minMargin > minDistance)
					majorTickValues.Insert(0, ActualMinimum);
				else
				{
					majorTickValues.RemoveAt(0);
					majorTickValues.Insert(0, ActualMinimum);
				}
			}
			

			if(!majorTickValues.Contains(ActualMaximum))
			{
				var maxMargin = Math.Abs(ActualMaximum - majorTickValues[majorTickValues.Count - 1]);
				if(maxMargin > minDistance)
					majorTickValues.Add(ActualMaximum);
				else
				{
					majorTickValues.RemoveAt(majorTickValues.Count - 1);
					majorTickValues.Add(ActualMaximum);
				}
			}

			majorLabelValues = majorTickValues;
		}

		//------------------------------------------------------------
		#region Private

		protected double CalcScaleStep(double dRange)
		{
			double[]	stepsMm	= {1, 2, 3, 5, 10, 20, 25, 50, 100, 150};
			double[]	stepsInch	= {0.02, 0.08, 0.12, 0.2, 0.4, 0.8, 1, 2, 4, 6};

			// The search starts at index 5 (20 mm or 0.8 in) and walks toward 3 to 7 ticks.
			int		nStart		= 5;	//Index 3 - 5, начинать нужно с более редкого значения				 
			int		nFirst		= nStart;

			MeasureUnit unit = AppSettings.Unit;

			double[] steps = unit == MeasureUnit.Inch ? stepsInch : stepsMm;

			int nMin		= 3;
			int nMax		= 7;	

			double dStep	= steps[nStart];
			int nCount		= (int)(dRange / dStep);

			// Where the tick count jumps from below 3 to above 7 between neighbouring steps (0.08
			// and 0.02 in), the finer step is kept, as stepping back up would loop forever.
			while((nCount < nMin) || (nCount > nMax))
			{
				if(nCount > nMax)
				{
					if(nStart < nFirst)
						return dStep;
					nStart++;
					// At either end of the table the last step is kept even if the count is
					// outside 3 to 7.
					if(nStart >= steps.Length)
						return dStep;
					dStep = steps[nStart];
				}
				else if(nCount < nMin)
				{
					nStart--;
					if(nStart < 0)
						return dStep;
					dStep = steps[nStart];
				}
				nCount = (int)(dRange / dStep);
			}

			return dStep;
		}
		//------------------------------------------------------------
		#endregion
		//------------------------------------------------------------
	}
}
