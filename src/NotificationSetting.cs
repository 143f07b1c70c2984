/// <summary>
/// All 0, Some 1, Default 2, so default(NotificationSetting) is All.
/// </summary>
public enum NotificationSetting
{
	All,
	Some,
	Default
}
