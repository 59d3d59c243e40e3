/*
 * Read-only keyed table: length, key lookup, key and value collections, dictionary enumeration and
 * object conversion.
 */
using System.Collections;

namespace Cyvator.qdex.Core.Numerics {

  public interface IQTabularData {
    int           Length { get; }

    object        this[object key] { get; }
    ICollection   Keys    { get; }
    ICollection   Values  { get; }

    IDictionaryEnumerator GetEnumerator();

    object ToObject();
  }

}
