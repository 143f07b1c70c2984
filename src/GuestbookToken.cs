/*
 * Marks a guestbook token: at start it looks up and hides its two glow sprites by child name, and
 * Set shows the normal graphic for Normal and hides it for Clue.
 */
using UnityEngine;

public class GuestbookToken : MonoBehaviour
{
    public enum Type
    {
        Normal, Clue
    }

    public GameObject normal;
    public UISprite glow1;
    public UISprite glow2;
    public UILabel questionMark;

    void Start()
    {
        // These lookups replace any inspector-assigned glow sprites, so children named "Glow1" and
        // "Glow2" must exist.
        glow1 = transform.FindChild("Glow1").GetComponent<UISprite>();
        glow2 = transform.FindChild("Glow2").GetComponent<UISprite>();
        
        glow1.gameObject.SetActive(false);
        glow2.gameObject.SetActive(false);
    }

    public void Set(Type type)
    {
        if (type == Type.Normal)
        {
            normal.SetActive(true);
        }
        else
        {
            normal.SetActive(false);
        }
    }
}
