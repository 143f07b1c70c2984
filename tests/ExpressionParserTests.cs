/*
 * Checks that nested sums print flattened, re-read operand values on each access, and that an
 * empty sum is zero.
 */
using TELVOZO.ExpressionParser;
using Xunit;

public class ExpressionParserTests
{
	[Fact]
	public void NestedSumIsFlattenedAndEvaluatedOnEachRead()
	{
		Number b = new Number(2.5);
		OperationSum sum = new OperationSum(new Number(1), new OperationSum(b, new Number(4)));

		Assert.Equal(7.5, sum.Value);
		Assert.Equal("( 1 + 2.5 + 4 )", sum.ToString());
		b.Value = 10;
		Assert.Equal(15, sum.Value);
		Assert.Equal(0, new OperationSum().Value);
	}
}
