// Stand-in for spine-unity's SkeletonUtility and SkeletonUtilityBone: a GameObject per bone under "SkeletonUtility-Root".
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonUtility : MonoBehaviour
	{
		[SerializeField] Transform boneRoot;

		// One GameObject per bone of the skeleton, named after it and nested as the bones are (not posed); answers the root bone's.
		public GameObject SpawnHierarchy(SkeletonUtilityBone.Mode mode, bool pos, bool rot, bool sca)
		{
			SkeletonAnimation anim = GetComponent<SkeletonAnimation>();
			anim.Initialize(false);
			if (boneRoot == null)
			{
				boneRoot = new GameObject("SkeletonUtility-Root").transform;
				boneRoot.parent = transform;
				boneRoot.localPosition = Vector3.zero;
				boneRoot.localRotation = Quaternion.identity;
				boneRoot.localScale = Vector3.one;
			}
			GameObject first = null;
			foreach (BoneData bone in anim.skeleton.data.bones)
			{
				if (bone.parent == null)
				{
					GameObject go = Spawn(bone, boneRoot, mode);
					if (first == null)
						first = go;
				}
			}
			return first;
		}

		GameObject Spawn(BoneData bone, Transform parent, SkeletonUtilityBone.Mode mode)
		{
			GameObject go = new GameObject(bone.name);
			go.transform.parent = parent;
			go.transform.localPosition = Vector3.zero;
			go.transform.localRotation = Quaternion.identity;
			go.transform.localScale = Vector3.one;
			SkeletonUtilityBone b = go.AddComponent<SkeletonUtilityBone>();
			b.skeletonUtility = this;
			b.boneName = bone.name;
			b.mode = mode;
			b.valid = true;
			foreach (BoneData child in GetComponent<SkeletonAnimation>().skeleton.data.bones)
			{
				if (child.parent == bone)
					Spawn(child, go.transform, mode);
			}
			return go;
		}
	}

	public class SkeletonUtilityBone : MonoBehaviour
	{
		public enum Mode
		{
			Follow,
			Override
		}

		[SerializeField] internal string boneName;
		[SerializeField] internal Mode mode;
		[SerializeField] internal SkeletonUtility skeletonUtility;
		[NonSerialized] public bool valid;

		// An invalid bone looks its bone up again in the skeleton.
		public void DoUpdate()
		{
			if (valid)
				return;
			SkeletonAnimation anim = skeletonUtility != null ? skeletonUtility.GetComponent<SkeletonAnimation>() : null;
			valid = anim != null && anim.valid && anim.skeleton.data.bones.Exists(b => b.name == boneName);
		}
	}
}
