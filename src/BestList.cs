using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Exposes the IEnumerable interface of BetterList
/// </summary>

public class BestList<T> : BetterList<T>, IEnumerable<T>
{
    /// <summary>
    /// Both enumerators forward to BetterList's GetEnumerator, so a BestList can be used with LINQ
    /// and with code that takes IEnumerable.
    /// </summary>
    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    IEnumerator<T> IEnumerable<T>.GetEnumerator()
    {
        return GetEnumerator();
    }
}
