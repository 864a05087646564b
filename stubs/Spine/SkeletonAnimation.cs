// Stand-in for the Spine animation runtime's engine components (Spine.Unity: SkeletonRenderer,
// SkeletonAnimation, SkeletonGraphic, SkeletonDataAsset, AtlasAsset, BoneFollower), written from the
// game's calls. Nothing is drawn; SkeletonAnimation runs its AnimationState each frame from
// Update with Time.deltaTime * timeScale, so Complete and Event handlers run as in the game.
using System;
using UnityEngine;

namespace Spine.Unity
{
	public class SkeletonDataAsset : ScriptableObject
	{
		public AtlasAsset[] atlasAssets = new AtlasAsset[0];
		[NonSerialized] SkeletonData skeletonData;

		/// <summary>There is no skeleton file: the data starts empty and keeps what is added to it.</summary>
		public SkeletonData GetSkeletonData(bool quiet)
		{
			if (skeletonData == null)
			{
				skeletonData = new SkeletonData();
			}
			return skeletonData;
		}
	}

	public class AtlasAsset : ScriptableObject
	{
		public Material[] materials = new Material[0];
	}

	public class SkeletonRenderer : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] public bool valid;
		[NonSerialized] public Skeleton skeleton;

		public Skeleton Skeleton
		{
			get
			{
				Initialize(false);
				return skeleton;
			}
		}

		public virtual void Awake()
		{
			Initialize(false);
		}

		/// <summary>Builds the skeleton from the data asset; a renderer with no asset (there is no
		/// art) gets a blank one.</summary>
		public virtual void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
			{
				return;
			}
			if (skeletonDataAsset == null)
			{
				skeletonDataAsset = ScriptableObject.CreateInstance<SkeletonDataAsset>();
			}
			skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
			valid = true;
		}
	}

	public class SkeletonAnimation : SkeletonRenderer
	{
		[NonSerialized] public AnimationState state;
		[SerializeField] string _animationName;
		public bool loop;
		public float timeScale = 1f;

		public AnimationState AnimationState
		{
			get
			{
				Initialize(false);
				return state;
			}
		}

		/// <summary>Setting a name other than the last one set starts it on track 0 with the current
		/// <see cref="loop"/>; an empty name clears track 0.</summary>
		public string AnimationName
		{
			get
			{
				Initialize(false);
				TrackEntry entry = state.GetCurrent(0);
				return entry == null ? null : entry.Animation.name;
			}
			set
			{
				Initialize(false);
				if (_animationName == value)
				{
					return;
				}
				_animationName = value;
				if (string.IsNullOrEmpty(value))
				{
					state.ClearTrack(0);
				}
				else
				{
					state.SetAnimation(0, value, loop);
				}
			}
		}

		/// <summary>With overwrite, a new AnimationState replaces the old one (its handlers are
		/// dropped) and the last set animation name starts again.</summary>
		public override void Initialize(bool overwrite)
		{
			if (valid && !overwrite)
			{
				return;
			}
			base.Initialize(overwrite);
			state = new AnimationState(new AnimationStateData(skeleton.data));
			if (!string.IsNullOrEmpty(_animationName))
			{
				state.SetAnimation(0, _animationName, loop);
			}
		}

		void Update()
		{
			if (!valid)
			{
				return;
			}
			state.Update(Time.deltaTime * timeScale);
		}
	}

	/// <summary>The UI form of the skeleton; here it only keeps its data asset.</summary>
	public class SkeletonGraphic : MonoBehaviour
	{
		public SkeletonDataAsset skeletonDataAsset;
		[NonSerialized] Skeleton skeleton;

		void Awake()
		{
			Initialize(false);
		}

		public void Initialize(bool overwrite)
		{
			if (skeleton != null && !overwrite)
			{
				return;
			}
			if (skeletonDataAsset == null)
			{
				return;
			}
			skeleton = new Skeleton(skeletonDataAsset.GetSkeletonData(false));
		}
	}

	/// <summary>Keeps its transform on a bone of the skeleton; a skeleton without that bone (there is
	/// no art) leaves it where it is.</summary>
	public class BoneFollower : MonoBehaviour
	{
		public SkeletonRenderer skeletonRenderer;
		public string boneName;
		public bool followBoneRotation = true;
		public bool followSkeletonFlip = true;
		[NonSerialized] Bone bone;

		public bool SetBone(string name)
		{
			boneName = name;
			bone = skeletonRenderer == null ? null : skeletonRenderer.Skeleton.FindBone(name);
			return bone != null;
		}

		public void Initialize()
		{
			bone = null;
			if (skeletonRenderer != null && !string.IsNullOrEmpty(boneName))
			{
				bone = skeletonRenderer.Skeleton.FindBone(boneName);
			}
		}

		void LateUpdate()
		{
			if (bone != null && skeletonRenderer != null)
			{
				transform.position = bone.GetWorldPosition(skeletonRenderer.transform);
			}
		}
	}

	public static class SkeletonExtensions
	{
		public static Vector3 GetWorldPosition(this Bone bone, Transform spineGameObjectTransform)
		{
			return spineGameObjectTransform.TransformPoint(new Vector3(bone.worldX, bone.worldY));
		}
	}
}
