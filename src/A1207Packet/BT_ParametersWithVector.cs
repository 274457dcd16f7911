/*
 * Turns a packet's short sample vector and its device parameters into points placed on the sample
 * axis, and interpolates the vector's value at the measured result position. Each subclass picks
 * its parameter wrapper in its constructor. SetWrappie then attaches the packet parameters to that
 * wrapper, and this must happen before GetVector or GetClosestResult read them.
 */
namespace A1207Packet;

using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

public abstract class BT_ParametersWithVector
{
  public ParametersWrapper Parameters { get; protected set; }
  protected short[] Vector { get; set; }
  public short[] RawVector => Vector;

  /// <summary>
  /// Only fills an existing wrapper; if Parameters is null it traces an error and leaves it unset.
  /// </summary>
  public void SetWrappie(BT_Parameters parameters)
  {
    if (Parameters == null)
    {
      Trace.TraceError("BT_ParametersWithVector.SetWrappie: trying to set model to not created parameters wrapper");
      return;
    }
    Parameters.Wrappie = parameters;
  }

  public void SetRawVector(short[] rawVector)
  {
    Vector = rawVector;
  }

  public bool IsVectorNull()
  {
    return Vector == null;
  }

  public abstract List<UPoint> GetVector();

  public UPoint GetClosestResult()
  {
    // The result position is Result_samples plus the pseudo PEP delay when Method is 3, and plus
    // the plain PEP delay otherwise.
    float resultUnits = Parameters.Result_samples + (Parameters.Method == 3 ? Parameters.PepDelayPseudo_samples : Parameters.PepDelay_samples);
    int prev = -1;
    int curr = -1;

    var vec = GetVector();
    if (vec == null)
    {
      return null;
    }

    // prev ends on the last point strictly below the result; the loop stops at the first point
    // strictly above it, so a point exactly on the result is skipped.
    for (int i = 0; i < vec.Count; i++)
    {
      if (resultUnits > vec[i].Sample) prev = i;
      if (resultUnits < vec[i].Sample) { curr = i; break; }
    }

    // Null when the result lies before the first point, after the last one, or the vector is
    // empty.
    if (prev == -1 || curr == -1)
    {
      return null;
    }

    float prev_sampleValue = vec[prev].Value;
    float curr_sampleValue = vec[curr].Value;
    float prev_sample = vec[prev].Sample;
    float curr_sample = vec[curr].Sample;
    float vectorCoeff = (curr_sampleValue - prev_sampleValue) / (curr_sample - prev_sample);
    // Linear interpolation between the two neighbours: prev (10, 100) and curr (20, 200) with
    // result 15 give slope 10 and intercept 0, so the value is 150.
    var interpolatedValue = vectorCoeff * resultUnits + (curr_sample * prev_sampleValue - prev_sample * curr_sampleValue) / (curr_sample - prev_sample);
    return new UPoint() { Sample = resultUnits, Value = interpolatedValue };
  }

  protected List<UPoint> GetVector_Int(float delay_samples)
  {
    return GetVector_Stat(Parameters, Vector, delay_samples);
  }

  public static List<UPoint> GetVector_Stat(ParametersWrapper parameters, short[] vector, float delay_samples)
  {
    short startVector_samples = parameters.StartVectorPoint_samples;
    short compressionFactor = parameters.VectorCompressionFactor;

    // A zero compression factor yields null, which GetClosestResult passes on as null.
    if (compressionFactor == 0)
    {
      return null;
    }

    // Index i maps to sample i*factor + start: factor 4 and start 100 put index 2 at sample 108.
    return vector.Select((d, i) => new UPoint() { Sample = (i * compressionFactor) + startVector_samples, Value = d }).ToList();
  }
}

public class BT_ParametersWithVectorRaw : BT_ParametersWithVector
{
  public BT_ParametersWithVectorRaw()
  {
    Parameters = new ParametersRawWrapper();
  }

  public override List<UPoint> GetVector()
  {
    int delay_samples = 0;
    return GetVector_Int(delay_samples);
  }
}

public class BT_ParametersWithVectorDelayed : BT_ParametersWithVector
{
  public BT_ParametersWithVectorDelayed()
  {
    // The delayed wrapper shifts the start point back by the rounded PEP delay, so points come out
    // relative to that delay.
    Parameters = new ParametersDelayedWrapper();
  }

  public override List<UPoint> GetVector()
  {
    float delay_samples = Parameters.PepDelay_samples;
    return GetVector_Int(delay_samples);
  }
}
