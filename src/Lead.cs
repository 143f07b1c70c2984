using UnityEngine;


public class Lead : MonoBehaviour
{
    public UILabel text;
    public UISprite icon;
    public TypewriterEffect typewriter;

    /// <summary>
    /// The typewriter restarts only when the label is empty, so updating a lead already shown
    /// doesn't replay it.
    /// </summary>
    public void Set(string textKey, string _icon)
    {
        //if its empty. create it from fresh. if its not empty, will just update the text 
        if (text.text == string.Empty)
        {
            typewriter.ResetToBeginning();
        }

        //if we are in travel and not detective, disable typewriter effect
        if (Application.loadedLevelName == "Travel")
        {
            typewriter.enabled = false;
        }

        text.text = Utils.Localize(textKey);
        icon.spriteName = _icon;
        icon.MakePixelPerfect();
        icon.transform.localScale = Vector3.one * 0.7f;
    }
}
