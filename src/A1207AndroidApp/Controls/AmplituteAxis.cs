/*
 * Defines an OxyPlot linear axis fixed to 0–100 for amplitude. It also defines a variant that
 * draws major ticks only, with no labels and no minor ticks.
 */
using System.Collections.Generic;

using A1207AndroidApp.Utils;

using OxyPlot.Axes;

namespace A1207AndroidApp.Controls
{
  public class AmplituteAxis : LinearAxis
  {
    public const double Y_MAX = 100;
    public const double Y_MIN = 0.0;

    public AmplituteAxis()
    {
      AbsoluteMaximum = Y_MAX;
      AbsoluteMinimum = Y_MIN;
      Minimum = Y_MIN;
      Maximum = Y_MAX;
    }
  }

  public class AmplituteEmptyAxis : AmplituteAxis
  {
    public override void GetTickValues(out IList<double> majorLabelValues, out IList<double> majorTickValues, out IList<double> minorTickValues)
    {
      // A fifth of the span gives six ticks: for the full range, 0, 20, 40, 60, 80 and 100.
      majorTickValues = CreateTickValues(ActualMinimum, ActualMaximum, (ActualMaximum - ActualMinimum) / 5, 1000);
      minorTickValues = new List<double>();
      majorLabelValues = new List<double>();
    }
  }
}
