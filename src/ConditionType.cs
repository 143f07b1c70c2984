/// <summary>
/// Three values, EQUALS 0, GREATER_OR_EQUAL 1, LESS_THAN 2, in declaration order.
/// </summary>
public enum ConditionType
{
	EQUALS,
	GREATER_OR_EQUAL,
	LESS_THAN
}
