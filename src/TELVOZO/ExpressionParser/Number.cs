/*
 * Leaf of the expression tree: a mutable double whose Value returns the stored number.
 */
namespace TELVOZO.ExpressionParser
{
    public class Number : IValue
    {
        private double m_Value;
        public Number(double aValue)
        {
            m_Value = aValue;
        }

        public double Value
        {
            get
            {
                return m_Value;
            }

            set
            {
                m_Value = value;
            }
        }

        public override string ToString()
        {
            // Uses current-culture formatting, so 1.5 can print as 1,5.
            return m_Value.ToString();
        }
    }
}
