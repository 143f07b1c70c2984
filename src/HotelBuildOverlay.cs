/*
 * Marks the hotel grid's build limits with two sliced sprites. They fade in on any configured
 * activate message and fade out on any deactivate message. Awake records each bounds sprite's
 * authored alpha and hides the sprite, and Start places the left and right markers on grid nodes.
 * Activate fades each sprite back to its recorded alpha.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class HotelBuildOverlay : MonoBehaviour
{
    private HotelGrid hotelGrid;

    public GameObject boundsRoot;
    public tk2dSlicedSprite leftBounds;
    public tk2dSlicedSprite rightBounds;
    public string[] activateMessages;
    public string[] deactivateMessages;

    private bool visible;
    /// <summary>
    /// Filled once in Awake; Activate looks up each sprite's original alpha here.
    /// </summary>
    public Dictionary<tk2dBaseSprite, float> alphas;

    void Awake()
    {
        foreach (string message in activateMessages)
        {
            Messenger.AddListener(message, Activate);
        }
        foreach (string message in deactivateMessages)
        {
            Messenger.AddListener(message, Deactivate);
        }

        alphas  = new Dictionary<tk2dBaseSprite, float>();
        // Collects only active children, so these are the sprites that get an alpha entry.
        tk2dBaseSprite[] sprites    = boundsRoot.GetComponentsInChildren<tk2dBaseSprite>();
        foreach(tk2dBaseSprite sprite in sprites)
        {
            alphas.Add(sprite, sprite.color.a);

            Color color = sprite.color;
            color.a = 0;
            sprite.color = color;
        }
        
    }

    void Start()
    {
        hotelGrid = FindObjectOfType<HotelGrid>();

        // The right marker sits one node past buildLimitMaxX and the left marker on
        // buildLimitMinX, both on row 12, and each is shifted by half a node in x and y.
        Vector3 offset  = hotelGrid.GetNodePosition(hotelGrid.buildLimitMaxX + 1, 12);
        offset.y -= hotelGrid.nodeSize / 2;
        offset.x -= hotelGrid.nodeSize / 2;
        rightBounds.transform.position = offset;
        
        offset  = hotelGrid.GetNodePosition(hotelGrid.buildLimitMinX, 12);
        offset.y -= hotelGrid.nodeSize / 2;
        offset.x -= hotelGrid.nodeSize / 2;
        leftBounds.transform.position = offset;
    }

    private void Activate()
    {
        // The visible flag ignores repeated messages, so each change of state starts only one set
        // of 0.15 s tweens.
        if (visible == false)
        {
            visible     = true;
            tk2dBaseSprite[] sprites    = boundsRoot.GetComponentsInChildren<tk2dBaseSprite>();
            foreach (tk2dBaseSprite sprite in sprites)
            {
                DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, alphas[sprite], 0.15f);
            }
        }
    }

    private void Deactivate()
    {
        if (visible == true)
        {
            visible = false;
            tk2dBaseSprite[] sprites    = boundsRoot.GetComponentsInChildren<tk2dBaseSprite>();
            foreach (tk2dBaseSprite sprite in sprites)
            {
                DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 0f, 0.15f);
            }
        }
    }
}
