/*
 * Sets the sibling TextMeshPro's text to the localized string for key, on Start and whenever
 * OnLocalize is invoked.
 */
using TMPro;
using Stopwatch = System.Diagnostics.Stopwatch;
using UnityEngine;

[RequireComponent(typeof(TextMeshPro))]
public class TMProLocalize : MonoBehaviour
{
    private TextMeshPro tmPro;
    public string key;

    void Start()
    {
        tmPro = GetComponent<TextMeshPro>();
        OnLocalize();
    }

    void OnLocalize()
    {
        tmPro.text = Utils.Localize(key);
    }
}
