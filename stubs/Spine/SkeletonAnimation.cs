// Stand-in for spine-unity's SkeletonAnimation: builds the skeleton and AnimationState from its data asset and moves the state on each Update.
using System;
using UnityEngine;

namespace Spine.Unity
{
	[RequireComponent(typeof(MeshRenderer))]
	public class SkeletonAnimation : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		public string initialSkinName;
		public bool loop;
		public float timeScale = 1f;
		[SerializeField] string _animationName;
		[NonSerialized] public Skeleton skeleton;
		[NonSerialized] public Spine.AnimationState state;
		[NonSerialized] public bool valid;

		// The animation on track 0. Setting another name starts it (with loop); null or empty clears the track.
		public string AnimationName
		{
			get
			{
				if (!valid)
					return _animationName;
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.Name;
			}
			set
			{
				if (AnimationName == value)
					return;
				_animationName = value;
				if (!valid)
					return;
				if (string.IsNullOrEmpty(value))
					state.ClearTrack(0);
				else
					state.SetAnimation(0, value, loop);
			}
		}

		void Awake()
		{
			Initialize(false);
		}

		// Builds the skeleton and state afresh from skeletonDataAsset (handlers on the old state are dropped).
		public void Reset()
		{
			Initialize(true);
		}

		// Missing data is a placeholder, which answers any animation or skin name.
		public void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
				return;
			SkeletonData data = skeletonDataAsset != null ? skeletonDataAsset.GetSkeletonData(false) : new SkeletonData { placeholder = true };
			skeleton = new Skeleton(data);
			if (!string.IsNullOrEmpty(initialSkinName) && initialSkinName != "default")
				skeleton.SetSkin(initialSkinName);
			state = new Spine.AnimationState(new AnimationStateData(data));
			valid = true;
			if (!string.IsNullOrEmpty(_animationName))
				state.SetAnimation(0, _animationName, loop);
		}

		void Update()
		{
			if (!valid)
				return;
			state.Update(Time.deltaTime * timeScale);
			state.Apply(skeleton);
		}
	}
}
