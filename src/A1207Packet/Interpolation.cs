namespace A1207Packet;

using System;

public static class Interpolation
{
  /// <summary>
  /// Sub-sample peak position from three neighbours; index must be at least 1 and below the last
  /// element.
  /// </summary>
  public static double Max(short[] vector, int index)
  {
    int diffPrev = vector[index] - vector[index - 1];
    int diffNext = vector[index + 1] - vector[index];

    // 1. Вычисление производной на отрезке x[n-1], x[n]
    // 1.2. Если производная больше нулю, то переход к выше расположенной точке
    if (diffPrev * diffNext > 0)
    {
      // Same-sign slopes mean no local extremum at index, so the integer index is kept.
      return index;
    }
    // 1.3. Исключение ситуации, когда можно ошибочно делить на ноль
    if (diffPrev == diffNext)
    {
      return index;
    }

    // 2. Вычисление производной на отрезке x[n], x[n+1]
    return index + (double)diffPrev / (diffPrev - diffNext) - 0.5;
  }

  public static double Max(int[] vector, int index)
  {
    int diffPrev = vector[index] - vector[index - 1];
    int diffNext = vector[index + 1] - vector[index];

    // 1. Вычисление производной на отрезке x[n-1], x[n]
    // Если производная больше нулю, то переход к выше расположенной точке
    if (diffPrev * diffNext > 0)
    {
      return index;
    }
    // Исключение ситуации, когда можно ошибочно делить на ноль
    if (diffPrev == diffNext)
    {
      return index;
    }


    // 2. Вычисление производной на отрезке x[n], x[n+1]
    return index + (double)diffPrev / (diffPrev - diffNext) - 0.5;
  }

  /// <summary>
  /// Walks back from min toward start to the last positive sample, then interpolates the crossing
  /// between it and the next sample; if none is positive, the given max is used.
  /// </summary>
  public static double Zero(short[] vector, int start, int min, int max)
  {
    for (int shift = min; shift > start; shift--)
    {
      if (vector[shift] > 0)
      {
        max = shift;
        break;
      }
    }

    // Ax + By + C = 0;
    // A = y0 - y1; B = x1 - x0; C = x0y1 - x1y0;
    double x0 = max;
    double y0 = vector[max];
    double y1 = vector[max + 1];
    // y1 equal to y0 yields infinity or NaN.
    double k = y0 / (y1 - y0);
    if (k < 0)
    {
      k = -k;
    }
    return x0 + k;
  }


  public static double Cos(short ampPrev, short ampCurr, short ampNext, double freqADC, double freqZond)
  {
    // Positive means the maximum lies on the rising edge; flipped to -1 below for the falling
    // edge.
    int rising = 1;

    // Первый шаг: определяем, в какой точке помещён максимум
    // 1. Вычислим амплитуду переднего фронта
    // 2. Вычислим амплитуду заднего фронта
    // 3. Вычисление отношения фронта
    double ratio = (double)(ampCurr - ampNext) / (ampCurr - ampPrev);
    if (ratio < 0)
    {
      ratio = -ratio;
    }

    // 4. Если полученное значение больше единицы, то переход к п.5. Иначе к п.6
    // 5. Если отношение больше единицы, то ищем максимум на спадающем экспоненте
    if (ratio > 1)
    {
      ratio = 1 / ratio;
      rising = -1;
    }

    // 6. Если отношение меньше единицы, то ищем максимум на восходящем экспоненте

    // Второй шаг: нахождение максимума экспоненциально-синусоидального сигнала
    //f(x) = cos(x);
    //f(x+a)=cos(x+a);
    //f(x-a)=cos(x-a);
    //q(x)=[f(x) - f(x-a)]/[f(x) - f(x+a)]

    // 1. Находим значение коэффициента: m_k = freqADC / freqZond;
    double k = freqADC / freqZond;

    // 2. Вычисляем двойное межточечное расстояние в случае частоты зондирования PRF
    double a = 12.56 / k;

    // 3. Дискретность (количество точек на оси Х)
    double n = 1000;

    // 4. Шаг вдоль оси Х
    double h = a / n;

    // 5. Аргумент обратной функции
    double q = 1;

    // 6. Цикл поиска экстремума
    int i = 0;
    // Scans half the grid; if q never drops below the ratio, i ends at n/2 and the result is about
    // 0.499.
    for (; i < n / 2; i++)
    {
      // 6.1. Значение аргумента
      double x = i * h;

      // 6.2. f(x) = cos(x);
      double point1 = Math.Cos(x);
      // f(x + a) = cos(x + a);
      double point2 = Math.Cos(x + a);
      // f(x - a) = cos(x - a);
      double point3 = Math.Cos(x - a);

      // 6.4. Вычисляем q(x) = [f(x) - f(x-a)]/[f(x) - f(x+a)]
      q = (point1 - point3) / (point1 - point2);

      // 6.5. Если q(x) <= |значению отношения дышловых значений|, то выйти из цикла
      if (q <= Math.Abs(ratio))
      {
        break;
      }
    }

    // Исключаем первый шаг
    i--;

    // 12. Вычисляем время от точкм перелома экспоненты до точки максимума
    return i / n * rising;
  }
}
