/*
 * Generic indexed vector of equatable, formattable structs; the two at overloads read or write one
 * element.
 */
using System;

namespace Cyvator.qdex.Core.Numerics {

  public interface IQVector<T> where T : struct, IEquatable<T>, IFormattable
  {
    T             at(int index);
    void          at(int index, T value);
    int           count   { get; }

  }

}
