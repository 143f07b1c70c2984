/// <summary>
/// Handler signature: takes a BitmaskData and answers true or false.
/// </summary>
public delegate bool BitmaskCheck(BitmaskData data);
