/*
 * Broadcasts SetCameraZoom with the zoom and time values and finishes at once, without waiting for
 * the zoom.
 */
using DG.Tweening;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Camera")]
    public class SetCameraZoom : FsmStateAction
    {
        public FsmFloat zoom;
        public FsmFloat time;
        
        public override void OnEnter()
        {
            Messenger.Broadcast("SetCameraZoom", zoom.Value, time.Value);
            Finish();
        }
    }
}
