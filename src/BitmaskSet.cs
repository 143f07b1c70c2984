/// <summary>
/// Handler signature: takes a BitmaskData and the bool state to set.
/// </summary>
public delegate void BitmaskSet(BitmaskData data, bool on);
