namespace CommunicationCommon;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Converts between a class with sequential or explicit layout and its raw bytes; T must be
/// marshalable, so it cannot be a plain struct here.
/// </summary>
public static class BinarySerializer<T> where T : class
{
  public static T FromByteArray(byte[] bytes)
  {
    IntPtr ptr = IntPtr.Zero;
    try
    {
      // Получаем длину структуры, выясняем длину
      int size = Marshal.SizeOf(typeof(T));
      // Выделяем память, функция выделяет память из глобальной кучи,
      // FreeHGlobal должна быть вызвана для высвобождения памяти
      ptr = Marshal.AllocHGlobal(size);
      // Копируем байты в созданную структуру
      Marshal.Copy(bytes, 0, ptr, size);
      // Маршалируем из неуправляемой памяти в управляемую переменную
      return (T)Marshal.PtrToStructure(ptr, typeof(T));
    }
    finally
    {
      // Освобождаем память, высвобождается память, расположенная в куче,
      // выделенная функцией AllocHGlobal
      if (ptr != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(ptr);
      }
    }
  }

  public static byte[] ToByteArray(T obj)
  {
    IntPtr ptr = IntPtr.Zero;
    try
    {
      int size = Marshal.SizeOf(typeof(T));
      ptr = Marshal.AllocHGlobal(size);
      // The block is fresh, so there are no old unmanaged fields to free first.
      Marshal.StructureToPtr(obj, ptr, false);
      // Маршалируем из неуправляемой памяти в управляемую
      byte[] bytes = new byte[size];
      Marshal.Copy(ptr, bytes, 0, size);
      return bytes;
    }
    finally
    {
      if (ptr != IntPtr.Zero)
      {
        Marshal.FreeHGlobal(ptr);
      }
    }
  }
}
