/*
 * Logical operators, each boolean form paired with a Bit-prefixed bitwise counterpart.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QLogicOperation {
    Not,
    Bitnot,
    And,
    Or,
    Xor,
    Imp,
    Nand,
    Nor,
    Xnor,
    Nimp,
    Bitand,
    Bitor,
    Bitxor,
    Bitnand,
    Bitnor,
    Bitxnor,
    Bitimp,
    Bitnimp,
  }

}
