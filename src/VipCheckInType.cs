/// <summary>
/// Two check-in kinds, Normal and Timed; a default-initialised value is Normal.
/// </summary>
public enum VipCheckInType
{
	Normal,
	Timed
}
