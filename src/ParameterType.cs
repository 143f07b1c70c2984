/// <summary>
/// Six values, NONE 0 through SUM_INT 5, in declaration order.
/// </summary>
public enum ParameterType
{
	NONE,
	INT,
	FLOAT,
	STRING,
	TWO_STRINGS,
	SUM_INT
}
