/// <summary>
/// Three values: INT 0, FLOAT 1, STRING 2.
/// </summary>
public enum PropertyType
{
	INT,
	FLOAT,
	STRING
}
