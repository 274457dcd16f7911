/*
 * A point pairing a sample position with its vector value.
 */
namespace A1207Packet;

public class UPoint
{
  public float Sample { get; set; }
  public float Value { get; set; }
}
