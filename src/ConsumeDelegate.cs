/// <summary>
/// Handler signature taking one ConsumableData and returning nothing.
/// </summary>
public delegate void ConsumeDelegate(ConsumableData data);
