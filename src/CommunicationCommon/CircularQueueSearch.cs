namespace CommunicationCommon;

using System.Collections.Generic;

public partial class CircularQueue<T>
{
  /// <summary>
  /// Whether the queued data from index (counted from the array start, past its end it wraps)
  /// begins with pattern; false when fewer queued elements than the pattern remain from there.
  /// </summary>
  private bool IsStartsWith(T[] pattern, int index)
  {
    if (index - _Begin + pattern.Length > Used())
    {
      return false;
    }

    for (int i = 0; i < pattern.Length; i++)
    {
      if (!EqualityComparer<T>.Default.Equals(_Data[(index + i) % Capacity], pattern[i]))
      {
        return false;
      }
    }

    return true;
  }
}
