/// <summary>
/// Two values: None is 0 and the default, Duration is 1.
/// </summary>
public enum ArtifactType
{
	None,
	Duration
}
