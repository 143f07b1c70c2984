/*
 * Holds song names with a cursor and a per-song gap. Songs are picked at random or in order with
 * wraparound, and each ordered step rolls a new delay.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public struct DGMPlaylist
{
    public List<string> songs;
    private float delayBetweenSongs;
    public int maxDelay, minDelay;

    private int index;
    public float DelayBetweenSongs
    {
        get
        {
            return delayBetweenSongs > 0 ? delayBetweenSongs : 10f;
        }
    }
    private float currentTrackLength; 	

    public string GetRandomSong()
    {
        index = Random.Range(0, songs.Count);
        return songs[index];     
    }

    public string PlayNext()
    {
        index++;

        // Loop
        if (index >= songs.Count)
        {
            index = 0;
        }  
        
        // Integer Random.Range excludes maxDelay. If both limits are 0 the roll is 0, which
        // DelayBetweenSongs turns into 10.
        delayBetweenSongs = Random.Range(minDelay, maxDelay);        

        return songs[index];     
    }
}
