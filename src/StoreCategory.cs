/// <summary>
/// Declares no named values; its only default value is 0.
/// </summary>
public enum StoreCategory
{
}
