namespace CommunicationCommon;

using System;

public partial class CircularQueue<T>
{
  private T[] _Data;
  private int _Begin;
  private int _End;
  private object _Lock = new object();

  private int _SizeOf_T = 1;

  public int Capacity => _Data.Length;

  /// <summary>
  /// Default capacity is 1 MiB elements; t_sizeof_bytes must equal the byte size of T because
  /// Buffer.BlockCopy offsets are in bytes.
  /// </summary>
  public CircularQueue(int size = 1048576, int t_sizeof_bytes = 1)
  {
    _Data = new T[size];
    _SizeOf_T = t_sizeof_bytes;
  }

  public void Clean()
  {
    _Begin = _End = 0;
  }

  #region Indices

  public bool IsEmpty()
  {
    return _Begin == _End;
  }

  public bool IsFull()
  {
    // Only detects the full state when the end is one slot behind the begin after wrapping;
    // CanEnqueue's Free check keeps one slot free in every case.
    return _Begin - _End == 1;
  }

  public int Used()
  {
    if (_Begin > _End)
    {
      // Wrapped case: e.g. capacity 10, begin 8, end 2 gives 10 - 8 + 2 = 4 used.
      return Capacity - _Begin + _End;
    }
    return _End - _Begin;
  }

  public int Free()
  {
    return Capacity - Used();
  }

  #endregion

  // ** data operations

  #region Enqueue & Dequeue

  /// <summary>
  /// One slot always stays free: a full array would leave the end on the begin, which reads as
  /// empty.
  /// </summary>
  public bool CanEnqueue(T[] data)
  {
    return !IsFull() && (Free() > data.Length);
  }

  public bool CanDequeue(int count)
  {
    return Used() >= count;
  }

  public void Enqueue(T[] data)
  {
    lock (_Lock)
    {
      if (!CanEnqueue(data))
      {
        // Thrown as a full-buffer signal, not a real stack overflow; callers must catch it to drop
        // or wait.
        throw new StackOverflowException();
      }

      EnqueueInt(data);
    }
  }

  private void EnqueueInt(T[] data)
  {
    int batchSize = data.Length;

    // Strict less-than sends an exact fit to the end into the wrap branch, which then copies zero
    // bytes to the start.
    if ((_End + batchSize) * _SizeOf_T < _Data.Length * _SizeOf_T)
    {
      // Простой случай, когда перехода через конец массива нет
      Buffer.BlockCopy(data, 0, _Data, _End * _SizeOf_T, data.Length * _SizeOf_T);
    }
    else
    {
      // Копируем сначала до конца массива _Data
      Buffer.BlockCopy(data, 0, _Data, _End * _SizeOf_T, (_Data.Length - _End) * _SizeOf_T);

      // Копируем остаток в начало массива _Data
      Buffer.BlockCopy(data, (_Data.Length - _End) * _SizeOf_T, _Data, 0, (data.Length - _Data.Length + _End) * _SizeOf_T);
    }

    // Modulo keeps the end inside the array, so an exact fit returns it to 0.
    _End = (_End + data.Length) % _Data.Length;
  }

  public T[] Dequeue(int count)
  {
    lock (_Lock)
    {
      if (Used() < count)
      {
        return null;
      }

      return DequeueInt(count);
    }
  }

  /// <summary>
  /// Returns a whole frame only when the head starts with prefix and some later position starts
  /// with suffix; otherwise nothing is removed, so partial frames stay queued.
  /// </summary>
  public T[] Dequeue(T[] prefix, T[] suffix)
  {
    lock (_Lock)
    {
      if (IsEmpty())
      {
        return null;
      }

      if (!IsStartsWith(prefix, _Begin))
      {
        return null;
      }

      for (int i = 0; i < Used(); i++)
      {
        if (IsStartsWith(suffix, _Begin + i))
        {
          // The frame includes the suffix, so i + suffix.Length elements are removed.
          return DequeueInt(i + suffix.Length);
        }
      }

      return null;
    }
  }

  #endregion

  public bool Read(int from, int count, out T[] result)
  {
    lock (_Lock)
    {
      // Reports whether the range lies inside the used data, but the copy runs anyway and may
      // return stale slots.
      bool inRange = (from + count) <= Used();
      // The offset may lie in the part that wrapped to the array's start.
      int start = (from + _Begin) % _Data.Length;

      result = new T[count];
      if ((start + result.Length) * _SizeOf_T < _Data.Length * _SizeOf_T)
      {
        Buffer.BlockCopy(_Data, start * _SizeOf_T, result, 0, result.Length * _SizeOf_T);
      }
      else
      {
        // Копируем конец
        Buffer.BlockCopy(_Data, start * _SizeOf_T, result, 0, ((this._Data.Length - start) * _SizeOf_T));
        // Копируем начало
        Buffer.BlockCopy(_Data, 0, result, (this._Data.Length - start) * _SizeOf_T,
            (count - this._Data.Length + start) * _SizeOf_T);
      }

      return inRange;
    }
  }

  private T[] DequeueInt(int count)
  {
    T[] result = new T[count];
    if ((_Begin + result.Length) * _SizeOf_T < _Data.Length * _SizeOf_T)
    {
      Buffer.BlockCopy(_Data, _Begin * _SizeOf_T, result, 0, result.Length * _SizeOf_T);
    }
    else
    {
      // Копируем конец
      Buffer.BlockCopy(_Data, _Begin * _SizeOf_T, result, 0, ((this._Data.Length - _Begin) * _SizeOf_T));
      // Копируем начало
      Buffer.BlockCopy(_Data, 0, result, (this._Data.Length - _Begin) * _SizeOf_T, (count - this._Data.Length + _Begin) * _SizeOf_T);
    }

    _Begin = (_Begin + count) % _Data.Length;
    return result;
  }

}
