/*
 * Color ring buffer that adds a 1-based indexer and converts its contents to and from a float
 * matrix with one RGBA row per color, oldest first.
 */
using MathNet.Numerics.LinearAlgebra;
using Cyvator.qdex.Core.Style;
using System;

namespace Cyvator.qdex.Core.Data
{
  public class QCircularBufferColor : QCircularBuffer<Style.QColor>
  {
    public QCircularBufferColor(int capacity = 5000) : base(capacity)
    { }

    public Style.QColor this[int index]
    {
      get
      {
        // Index 1 is the oldest color and Count the newest; the value is shifted to GetValue's
        // 0-based offset.
        if (index <= 0 || index > Count)
          throw new ArgumentOutOfRangeException(nameof(index));

        return GetValue(index - 1);
      }
    }

    public Numerics.matrixf ToMatrix()
    {
      var array = ToArray();
      var result = Matrix<float>.Build.Dense(array.Length, 4);

      for (int i = 0; i < array.Length; i++)
      {
        // Each channel is divided by 255, so a channel value of 255 becomes 1.0 and 0 stays 0.
        result.At(i, 0, ((float)array[i].Red() / 255));
        result.At(i, 1, ((float)array[i].Green() / 255));
        result.At(i, 2, ((float)array[i].Blue() / 255));
        result.At(i, 3, ((float)array[i].Alpha() / 255));
      }

      return new Numerics.matrixf(result);
    }

    public void Add(Numerics.matrixf data)
    {
      // The matrix's colors are enqueued in one locked pass that raises a single Modified event.
      var colorsEnumerable = new QMatrixToColorEnumerable(data);
      base.Add(colorsEnumerable);
    }
  }
}
