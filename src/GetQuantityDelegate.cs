/// <summary>
/// Signature: given an int index, returns an int quantity.
/// </summary>
public delegate int GetQuantityDelegate(int index);
