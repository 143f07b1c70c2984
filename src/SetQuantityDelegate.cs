/// <summary>
/// Signature taking an int index and the int amount to store.
/// </summary>
public delegate void SetQuantityDelegate(int index, int amount);
