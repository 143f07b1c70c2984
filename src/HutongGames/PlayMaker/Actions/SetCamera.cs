using DG.Tweening;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Camera")]
    public class SetCamera : FsmStateAction
    {
        public FsmGameObject target;
        public FsmVector3 offset;
        public FsmFloat zoom;
        public float time;

        // Should the camera follow the target?
        public bool followTarget;

        // Should the UI show cinematic black bars?
        public bool cinematicBars;

        // Event to send when the transition time has passed
        public FsmEvent finishEvent;
        
        /// <summary>
        /// Target, zoom and cinematic bars are each optional; time applies to both the move and the
        /// zoom.
        /// </summary>
        public override void OnEnter()
        {
            if (!target.IsNone)
            {
                // Move the camera to the target
                Messenger.Broadcast("SetCameraTarget", target.Value, offset.Value, time, followTarget);
            }
            
            if (!zoom.IsNone)
            {
                Messenger.Broadcast("SetCameraZoom", zoom.Value, time);
            }
            
            if (cinematicBars)
            {
                // Open black bars
                Messenger.Broadcast("OpenCinematicBars");
            }

            if (finishEvent == null)
            {
                Finish();
            }
            else
            {
                // Send the event once the transition time has passed
                base.Owner.transform.DOLocalMove(UnityEngine.Vector3.zero, time, false).OnComplete(() =>
                {
                    Fsm.Event(finishEvent);
                });
            }
        }

        public override void OnExit()
        {
            // Only stops following when this action asked to follow a target.
            if (!target.IsNone && followTarget)
            {
                Messenger.Broadcast("StopCameraFollow");
            }
            
            base.OnExit();
        }
    }
}
