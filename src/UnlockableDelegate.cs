/// <summary>
/// Handler signature receiving one UnlockableData and returning nothing.
/// </summary>
public delegate void UnlockableDelegate(UnlockableData data);
