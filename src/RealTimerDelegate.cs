/// <summary>
/// Handler signature receiving the RealTimer concerned and returning nothing.
/// </summary>
public delegate void RealTimerDelegate(RealTimer timer);
