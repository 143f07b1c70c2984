/*
 * Fades every child sprite and TextMeshPro text out when OnZoom receives a zoom at or below 0.32,
 * and back in above that value, each over 0.25 seconds. Start polls once per frame until a
 * tk2dCamera instance exists.
 */
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class HideAtZoom : MonoBehaviour
{
    const float hideAt      = 0.32f;
    const float fadeTime    = 0.25f; 

    private tk2dCamera cam;
    private tk2dBaseSprite[] sprites;
    private TextMeshPro[] texts;

    void Awake()
    {
        Destroy(this);
        // Including inactive children means objects that are switched on later fade too.
        sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
        texts   = GetComponentsInChildren<TextMeshPro>(true);
    }

    IEnumerator Start()
    {
        do
        {
            cam = tk2dCamera.Instance;
            yield return null;
        }
        while (cam == null);
    }

    private void OnZoom(float zoom)
    {
        if (zoom <= hideAt)
        {
            Hide();
        }
        else
        {
            Show();
        }
    }

    private void Hide(bool fade = true)
    {
        foreach (tk2dBaseSprite sprite in sprites)
        {
            // Each call creates and plays a new alpha tween; with fade false the duration is zero
            // and the change is immediate.
            DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 0f, fade ? fadeTime : 0f).Play();
        }
        foreach(TextMeshPro text in texts)
        {
            DOTween.ToAlpha(() => text.color, c => text.color = c, 0f, fade ? fadeTime : 0f).Play();
        }
    }

    private void Show(bool fade = true)
    {
        foreach (tk2dBaseSprite sprite in sprites)
        {
            DOTween.ToAlpha(() => sprite.color, c => sprite.color = c, 1f, fade ? fadeTime : 0f).Play();
        }
        foreach (TextMeshPro text in texts)
        {
            DOTween.ToAlpha(() => text.color, c => text.color = c, 1f, fade ? fadeTime : 0f).Play();
        }
    }

    private void OnEnable()
    {
        if(cam == null)
        {
            cam = tk2dCamera.Instance;
        }
    }
}
