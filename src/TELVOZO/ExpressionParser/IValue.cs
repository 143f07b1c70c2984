/*
 * Declares IValue, whose implementers expose a read-only double Value.
 */
namespace TELVOZO.ExpressionParser
{
    public interface IValue
    {
        double Value { get; }
    }
}
