/*
 * Moves one icon from a start point to a target along a bezier curve and reports progress back to
 * its floater. Set places it, and DoFloat builds the curve's control points from Info and starts
 * the Floating coroutine. The coroutine waits out the launch delay, then follows a tweened
 * progress value each frame until the manager's float time has passed. It then announces arrival
 * and fires its callbacks. Target and offset are read every frame, so ChangeTarget and
 * ChangeOffset take effect mid-flight.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class FloaterFollower : MonoBehaviour 
{
	public struct Info
	{
		public float delay;
		public Transform target;
        public Vector3 targetOffset;
        public Vector3 control1;
        public Vector3 control2;
        public float pathVariance;
		public bool fromLeft;
		public bool last;
        public bool first;
        public FloatToUI.Type type;
		public FloatToUI.Callback callback;
	}

	public tk2dSprite icon;
	public GameObject sparkleTrail;
	public Transform mTransform;
    private float percent;

	Info info;

	public void Set(int layer, Transform parent, Vector3 pos, Vector3 scale)
	{
		Utils.SetLayer(layer, mTransform);
		mTransform.parent = parent;
		mTransform.transform.position = pos;
		mTransform.localScale = scale;

		sparkleTrail.SetActive(false);
		icon.color = icon.color.SetAlpha(1f);
	}

	public void DoFloat(Info _info)
	{
		info = _info;

		//Start floating the little icon
		Vector3 startPos = mTransform.position;
		Vector3 c1, c2;

		// c1 hangs off the start point and c2 off the destination. Both then shift by the same
		// random x.
		c1 = startPos + info.control1;
		c2 = info.target.position + info.targetOffset + info.control2;
        icon.enabled = false;

        float s = mTransform.localScale.x;

        float x = Random.Range(-info.pathVariance, info.pathVariance);
        c1.x += x;
        c2.x += x;

        // Mirrors each control point's x about its own anchor. For example, with startPos.x = 0,
        // c1.x = 1.1 becomes −1.1.
        if (info.fromLeft)
        {
            c1.x = 2f * startPos.x - c1.x;
            c2.x = 2f * (info.target.position.x + info.targetOffset.x) - c2.x;
        }

        // Room rate ignores the random shift and the mirroring, and bends both ends by half of
        // control1.
        if (info.type == FloatToUI.Type.RoomRate)
        {
            c1 = startPos + info.control1 * 0.5f;
            c2 = info.target.position + info.targetOffset + info.control1 * 0.5f;
        }

        info.control1 = c1;
        info.control2 = c2;

        mTransform.DOScaleX(s * 1.5f, MonoSingleton<FloaterManager>.Instance.float_time / 2).SetLoops(2, LoopType.Yoyo);
        mTransform.DOScaleY(s * 1.5f, MonoSingleton<FloaterManager>.Instance.float_time / 2).SetLoops(2, LoopType.Yoyo);

		StartCoroutine(Floating(s));
	}

    public void ChangeTarget(Transform newTarget)
    {
        info.target = newTarget;

        mTransform.parent = newTarget.parent;
    }

    public void ChangeOffset(Vector3 offset)
    {
        info.targetOffset = offset;
    }

	IEnumerator Floating(float scale)
	{
		Vector3 startPos = mTransform.position;
        Vector3 c1 = info.control1;
        Vector3 c2 = info.control2;

        float duration = MonoSingleton<FloaterManager>.Instance.float_time;

        mTransform.DOScaleX(scale * 1.5f, MonoSingleton<FloaterManager>.Instance.float_time / 2).SetLoops(2, LoopType.Yoyo);
        mTransform.DOScaleY(scale * 1.5f, MonoSingleton<FloaterManager>.Instance.float_time / 2).SetLoops(2, LoopType.Yoyo);

        percent = 0;

        // The progress tween shares the coroutine's delay, so it stays at 0 until the icon
        // appears, then eases from 0 to 1 over float_time.
        DOTween.To(() => { return percent; }, p => { percent = p; }, 1, duration).SetDelay(info.delay).SetEase(MonoSingleton<FloaterManager>.Instance.ease);

		yield return new WaitForSeconds(info.delay);

		icon.enabled = true;

		if (info.last)
		{
			info.callback(FloatToUI.Event.StartAfterDelay, null, null);
			if (info.type != FloatToUI.Type.CriticStar && info.type != FloatToUI.Type.VipCheckin)
            {
				sparkleTrail.SetActive(true);
			}
		}

		float t = 0;
		while (t < duration)
		{
            // Puzzle rebuilds the curve each frame from the current position toward the live
            // target, so a moving target is still reached.
            if (info.type == FloatToUI.Type.Puzzle)
            {
                c2 = info.target.position + info.targetOffset;
                c1 = mTransform.position;
            }

            Vector3 pos = Utils.CalculateBezierPointQuad(startPos, c1, c2, info.target.position + info.targetOffset, percent);
            // z equals the launch delay, which gives each follower a separate depth in launch
            // order.
            pos.z = info.delay;
			mTransform.position = pos;

			yield return null;

            t += Time.deltaTime;
		}

        Messenger.Broadcast("FloaterArrive");
        Messenger.Broadcast(string.Format("FloaterArrive_{0}", info.type.ToString()));

        // Puzzle icons stay where they land.
        if (info.type != FloatToUI.Type.Puzzle)
        {
            this.Recycle();

            if (info.last)
                info.callback(FloatToUI.Event.FollowComplete, null, null);
         }

        // The first follower, launched with zero delay, applies the reward.
        if (info.first)
            info.callback(FloatToUI.Event.ReachedTarget, null, null);

	}
}
