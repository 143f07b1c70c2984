/// <summary>
/// SOFT 0, HARD 1, THIRD 2; PurchaseConfirmData.type holds one of these.
/// </summary>
public enum CurrencyType
{
	SOFT,
	HARD,
	THIRD
}
