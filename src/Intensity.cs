/*
 * A serializable set of integers: a base intensity plus one integer for each named awaiting or
 * requesting state.
 */
using UnityEngine;


[System.Serializable]
public class Intensity
{
    public int baseIntensity;
    public int awaitingClean;
    public int awaitingUnwrap;
    public int awaitingCheckIn;
    public int awaitingCheckOut;
    public int requestingFood;
    public int requesingClean;
}
