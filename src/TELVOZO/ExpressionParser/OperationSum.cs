/*
 * Sum node whose constructor flattens OperationSum arguments into one list, so new OperationSum(a,
 * new OperationSum(b, c)) holds a, b and c and prints "( a + b + c )".
 */
using System.Collections.Generic;
using System.Linq;
namespace TELVOZO.ExpressionParser
{
    public class OperationSum : IValue
    {
        IValue[] m_Values;
        public OperationSum(params IValue[] aValues)
        {
			List<IValue> tValues = new List<IValue>(aValues.Length);
			foreach(var v in aValues)
			{
				// Inner sums were already flattened when they were built, so a single level of
				// expansion yields a flat list at any depth.
				var temp = v as OperationSum;
				if (temp == null)
					tValues.Add(v);
				else
					tValues.AddRange(temp.m_Values);
			}
			m_Values = tValues.ToArray();
        }
        public double Value
        {
            get
            {
                // Recomputed on every read, and an empty sum gives 0.
                return m_Values.Select(v => v.Value).Sum();
            }
        }

        public override string ToString()
        {
            return "( " + string.Join(" + ", m_Values.Select(v => v.ToString()).ToArray()) + " )";
        }
    }
}
