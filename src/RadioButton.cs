/*
 * Toggle in a named group: a click broadcasts a group deselect and then selects this button, so
 * every listening button in that group switches to its deselected texture's sprite name.
 */
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class RadioButton : MonoBehaviour
{ 
	public string group;
	public Texture selected;
	public Texture deselected;
	public bool startSelected;
	UIButton button;
    bool active;
    bool listening;

    void Awake()
    {
		button = GetComponent<UIButton>();

		if (startSelected) {
			// The button is fetched first because Select writes its sprite.
			Select();
		}
	}

    void OnEnable()
    {
        // The flag stops re-enables from adding a second listener; no listeners are added in the
        // Start scene.
        if (!listening && Application.loadedLevelName != "Start")
        {
            Messenger.AddListener<string, bool>("DeselectRadioButtonGroup", DeselectGroup);
            Messenger.AddListener("SceneFadingOut", OnLeaving);
            listening = true;
        }
    }

    void OnLeaving()
    {
        Messenger.RemoveListener<string, bool>("DeselectRadioButtonGroup", DeselectGroup);
        listening = false;
    }
    
    public void OnClick()
    {
        // Broadcast before Select, since this button is in the group too and would otherwise
        // deselect itself right after selecting.
        Messenger.Broadcast("DeselectRadioButtonGroup", group, true);
        Select();
    }

    public virtual void Select()
    {
        active = true;
		button.normalSprite = selected.name;
    }

    public virtual void Deselect()
    {
        active = false;
		button.normalSprite = deselected.name;
    }

    void DeselectGroup(string grp, bool now)
    {
        if (group == grp)
        {
            if (now)
                Deselect();
            else
                Invoke("Deselect", 0.01f);
        }
    }
}
