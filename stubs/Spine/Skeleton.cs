// Stand-in for spine-csharp's Skeleton: its data, skin, horizontal flip and alpha.
using System;

namespace Spine
{
	public class Skeleton
	{
		public SkeletonData data;
		public bool flipX;
		Skin skin;
		float a = 1f;

		public Skeleton(SkeletonData data)
		{
			this.data = data;
		}

		public SkeletonData Data { get { return data; } }
		public Skin Skin { get { return skin; } }
		public bool FlipX { get { return flipX; } set { flipX = value; } }
		public float A { get { return a; } set { a = value; } }

		public void SetSkin(string skinName)
		{
			Skin found = data.FindSkin(skinName);
			if (found == null)
				throw new ArgumentException("Skin not found: " + skinName, "skinName");
			SetSkin(found);
		}

		public void SetSkin(Skin newSkin)
		{
			skin = newSkin;
		}

		// Bones and slots are not posed by the stand-in, so the setup pose has nothing to restore.
		public void SetToSetupPose()
		{
		}
	}
}
