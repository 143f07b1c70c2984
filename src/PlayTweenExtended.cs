/*
 * Extends the tween player: forward play starts only while the target's first child tweener is
 * idle, plus reverse play and a sent click.
 */
using UnityEngine;

public class PlayTweenExtended : UIPlayTween {

	public void PlayForward()
    {
        UITweener tweener = this.tweenTarget.GetComponentsInChildren<UITweener>(true)[0];
        
        if (tweener.enabled == false)
        {
            base.Play(true);
        }
	}

    public void PlayReverse()
    {
        base.Play(false);
    }

    public void SendClick()
    {
        SendMessage("OnClick");
    }
}
