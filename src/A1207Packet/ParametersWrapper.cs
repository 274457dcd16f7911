/*
 * Exposes a packet's BT_Parameters in usable units. Fixed-point fields are divided into floats,
 * high and low halves of results are joined, and the command word is split into an executed flag
 * and a 15-bit type. Each setter reads Wrappie into a local, changes one field and assigns the
 * whole value back, which keeps the change if BT_Parameters is a value type. Vector and gate
 * positions are abstract. The raw subclass passes them through, while the delayed one reports them
 * shifted by the rounded PEP delay.
 */
namespace A1207Packet;

using System;

public abstract class ParametersWrapper
{
  public BT_Parameters Wrappie { get; set; }
  public string StartFlag => Wrappie.StartFlag;
  public short Size => Wrappie.Size;
  public short ProtocolVersion => Wrappie.ProtocolVersion;
  /// <summary>
  /// The stored value is in hundredths, so 215 reads as 2.15.
  /// </summary>
  public float DesignVersion => Wrappie.DesignVersion / 100f;
  public short Speed { get => Wrappie.Speed; set { var parameters = Wrappie; parameters.Speed = value; Wrappie = parameters; } }
  public short Metric { get => Wrappie.Metric; set { var parameters = Wrappie; parameters.Metric = value; Wrappie = parameters; } }
  /// <summary>
  /// True when bit 15 of the command word is set.
  /// </summary>
  public bool IsCommandExecuted => ((Wrappie.CommandType >> 15) == 1);
  /// <summary>
  /// True for any nonzero word, including one that holds only the executed bit.
  /// </summary>
  public bool HasCommandPushed => (Wrappie.CommandType > 0);
  /// <summary>
  /// The getter drops bit 15, so 0x8003 reads as 3 with IsCommandExecuted true. The setter also
  /// masks it, so writing a type clears the executed flag.
  /// </summary>
  public ushort CommandType { get => (ushort)(Wrappie.CommandType & 0x7fff); set { var parameters = Wrappie; parameters.CommandType = (ushort)(value & 0x7fff); Wrappie = parameters; } }
  public short CommandValue { get => Wrappie.CommandValue; set { var parameters = Wrappie; parameters.CommandValue = value; Wrappie = parameters; } }
  public short Mode { get => Wrappie.Mode; set { var parameters = Wrappie; parameters.Mode = value; Wrappie = parameters; } }
  public short Gain { get => Wrappie.Gain; set { var parameters = Wrappie; parameters.Gain = value; Wrappie = parameters; } }
  public short FirstGateLevel_percent { get => Wrappie.FirstGateLevel_percent; set { var parameters = Wrappie; parameters.FirstGateLevel_percent = value; Wrappie = parameters; } }
  public short SecondGateLevel_percent { get => Wrappie.SecondGateLevel_percent; set { var parameters = Wrappie; parameters.SecondGateLevel_percent = value; Wrappie = parameters; } }
  public short VectorCompressionFactor { get => Wrappie.VectorCompressionFactor; set { var parameters = Wrappie; parameters.VectorCompressionFactor = value; Wrappie = parameters; } }
  /// <summary>
  /// VDelay values are stored in hundredths.
  /// </summary>
  public float VDelay41 => Wrappie.VDelay41 / 100f;
  public float VDelay42 => Wrappie.VDelay42 / 100f;
  public short Method => Wrappie.Method;
  /// <summary>
  /// High holds whole samples and low holds ten-thousandths: 120 and 2500 give 120.25.
  /// </summary>
  public float Result_samples => Wrappie.ResultHigh_samples + (Wrappie.ResultLow_samples / 10000f);
  public float VDelay51 => Wrappie.VDelay51 / 100f;
  public float VDelay52 => Wrappie.VDelay52 / 100f;
  /// <summary>
  /// The display result joins its halves the same way as Result_samples.
  /// </summary>
  public float ResultDisplay => Wrappie.ResultDisplayHigh + (Wrappie.ResultDisplayLow / 10000f);
  public short[] Noise => Wrappie.Noise;
  /// <summary>
  /// Both branches scale by one hundredth, so 250 gives 2.5 samples. GetClosestResult adds this to
  /// Result_samples.
  /// </summary>
  public float PepDelay_samples => (PepType != 1 ? Wrappie.PepDelay_samples * 10f / 1000f : Wrappie.PepDelay_samples / 100f);
  public float PepDelayPseudo_samples => (PepType != 1 ? Wrappie.PepDelayPseudo_samples * 10f / 1000f : Wrappie.PepDelayPseudo_samples / 100f);
  public short Sampling_mhz => Wrappie.Sampling_mhz;
  public short EventVariable => Wrappie.EventVariable;
  public short BatteryStatus => Wrappie.BatteryStatus;
  public short CalibrationSpeed => Wrappie.CalibrationSpeed;
  public short CompressedVectorLength_bytes => Wrappie.CompressedVectorLength_bytes;
  public short PepType => Wrappie.PepType;
  public short ContactStatus => Wrappie.ContactStatus;
  /// <summary>
  /// Position properties are left to subclasses so each can decide whether they are device
  /// positions or are shifted by the PEP delay.
  /// </summary>
  public abstract short StartVectorPoint_samples { get; set; }
  public abstract short EndVectorPoint_samples { get; set; }
  public abstract short StartFirstGate_samples { get; set; }
  public abstract short EndFirstGate_samples { get; set; }
  public abstract short StartSecondGate_samples { get; set; }
  public abstract short EndSecondGate_samples { get; set; }
}

/// <summary>
/// Reads and writes positions unchanged from Wrappie.
/// </summary>
public class ParametersRawWrapper : ParametersWrapper
{
  public override short StartVectorPoint_samples { get => Wrappie.StartVectorPoint_samples; set { var parameters = Wrappie; parameters.StartVectorPoint_samples = value; Wrappie = parameters; } }
  public override short EndVectorPoint_samples { get => Wrappie.EndVectorPoint_samples; set { var parameters = Wrappie; parameters.EndVectorPoint_samples = value; Wrappie = parameters; } }
  public override short StartFirstGate_samples { get => Wrappie.StartFirstGate_samples; set { var parameters = Wrappie; parameters.StartFirstGate_samples = value; Wrappie = parameters; } }
  public override short EndFirstGate_samples { get => Wrappie.EndFirstGate_samples; set { var parameters = Wrappie; parameters.EndFirstGate_samples = value; Wrappie = parameters; } }
  public override short StartSecondGate_samples { get => Wrappie.StartSecondGate_samples; set { var parameters = Wrappie; parameters.StartSecondGate_samples = value; Wrappie = parameters; } }
  public override short EndSecondGate_samples { get => Wrappie.EndSecondGate_samples; set { var parameters = Wrappie; parameters.EndSecondGate_samples = value; Wrappie = parameters; } }
}
/// <summary>
/// Each getter subtracts the PEP delay rounded by Math.Round (to even, so 2.5 becomes 2), and each
/// setter adds it back. With delay 2.5, a stored 100 reads as 98, and writing 98 stores 100. The
/// delay is read from the current Wrappie, so a round trip returns the same value only while
/// PepDelay is unchanged. Results outside the short range wrap in the cast.
/// </summary>
public class ParametersDelayedWrapper : ParametersWrapper
{
  public override short StartVectorPoint_samples { get => (short)(Wrappie.StartVectorPoint_samples - (short)Math.Round(PepDelay_samples)); set { var parameters = Wrappie; parameters.StartVectorPoint_samples = (short)(value + (short)Math.Round(PepDelay_samples)); Wrappie = parameters; } }
  public override short EndVectorPoint_samples { get => (short)(Wrappie.EndVectorPoint_samples - (short)Math.Round(PepDelay_samples)); set { var parameters = Wrappie; parameters.EndVectorPoint_samples = (short)(value + (short)Math.Round(PepDelay_samples)); Wrappie = parameters; } }
  public override short StartFirstGate_samples { get => (short)(Wrappie.StartFirstGate_samples - (short)Math.Round(PepDelay_samples)); set { var parameters = Wrappie; parameters.StartFirstGate_samples = (short)(value + (short)Math.Round(PepDelay_samples)); Wrappie = parameters; } }
  public override short EndFirstGate_samples { get => (short)(Wrappie.EndFirstGate_samples - (short)Math.Round(PepDelay_samples)); set { var parameters = Wrappie; parameters.EndFirstGate_samples = (short)(value + (short)Math.Round(PepDelay_samples)); Wrappie = parameters; } }
  public override short StartSecondGate_samples { get => (short)(Wrappie.StartSecondGate_samples - (short)Math.Round(PepDelay_samples)); set { var parameters = Wrappie; parameters.StartSecondGate_samples = (short)(value + (short)Math.Round(PepDelay_samples)); Wrappie = parameters; } }
  public override short EndSecondGate_samples { get => (short)(Wrappie.EndSecondGate_samples - (short)Math.Round(PepDelay_samples)); set { var parameters = Wrappie; parameters.EndSecondGate_samples = (short)(value + (short)Math.Round(PepDelay_samples)); Wrappie = parameters; } }
}
