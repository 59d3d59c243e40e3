/*
 * Comparison operators: six forms test one value against zero, six compare two operands.
 */
namespace Cyvator.qdex.Core.Models {
  public enum QCompareOperation {
    LessZero,
    LessOrEqualZero,
    EqualZero,
    NotEqualZero,
    GreaterOrEqualZero,
    GreaterZero,
    Less,
    LessOrEqual,
    Equal,
    NotEqual,
    GreaterOrEqual,
    Greater,
  }

}
