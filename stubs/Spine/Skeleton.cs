// Stand-in for the Spine animation runtime (Spine): skeleton data and the skeleton made from it
// (SkeletonData, Skeleton, Bone, BoneData, Animation, Event, EventData), written from the game's
// calls. Plain and in memory: there is no art, so the data holds only what is put in it, and an
// animation the data does not know is made on first use with a fixed duration.
using System;

namespace Spine
{
	public class SkeletonData
	{
		/// <summary>The duration of an animation that the data does not know: there is no art, so the
		/// animations the code asks for are made on first use with this length, and Complete still
		/// fires when they end.</summary>
		public const float DefaultAnimationDuration = 1f;

		internal ExposedList<BoneData> bones = new ExposedList<BoneData>();
		internal ExposedList<EventData> events = new ExposedList<EventData>();
		internal ExposedList<Animation> animations = new ExposedList<Animation>();

		public ExposedList<BoneData> Bones { get { return bones; } }
		public ExposedList<EventData> Events { get { return events; } }
		public ExposedList<Animation> Animations { get { return animations; } }

		/// <summary>The animation of that name; one the data does not know is added with
		/// <see cref="DefaultAnimationDuration"/> and no events.</summary>
		public Animation FindAnimation(string animationName)
		{
			if (animationName == null)
			{
				throw new ArgumentNullException("animationName", "animationName cannot be null.");
			}
			foreach (Animation animation in animations)
			{
				if (animation.name == animationName)
				{
					return animation;
				}
			}
			Animation made = new Animation(animationName, DefaultAnimationDuration);
			animations.Add(made);
			return made;
		}
	}

	public class Skeleton
	{
		public SkeletonData data;
		public bool flipX;
		internal ExposedList<Bone> bones = new ExposedList<Bone>();

		public Skeleton(SkeletonData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", "data cannot be null.");
			}
			this.data = data;
			foreach (BoneData boneData in data.bones)
			{
				bones.Add(new Bone(boneData));
			}
		}

		/// <summary>Null when the skeleton has no bone of that name.</summary>
		public Bone FindBone(string boneName)
		{
			if (boneName == null)
			{
				throw new ArgumentNullException("boneName", "boneName cannot be null.");
			}
			foreach (Bone bone in bones)
			{
				if (bone.data.name == boneName)
				{
					return bone;
				}
			}
			return null;
		}
	}

	public class BoneData
	{
		public string name;

		public BoneData(string name)
		{
			this.name = name;
		}
	}

	/// <summary>Nothing is posed: the world position is where it is set, in the skeleton's space.</summary>
	public class Bone
	{
		internal BoneData data;
		public float worldX, worldY;

		public Bone(BoneData data)
		{
			this.data = data;
		}
	}

	public class Animation
	{
		public string name;
		public float duration;
		/// <summary>The events the animation fires, each at its <see cref="Event"/> time.</summary>
		internal Event[] events;

		public Animation(string name, float duration, params Event[] events)
		{
			this.name = name;
			this.duration = duration;
			this.events = events ?? new Event[0];
		}
	}

	public class Event
	{
		public EventData data;
		internal float time;

		public Event(float time, EventData data)
		{
			this.time = time;
			this.data = data;
		}

		public EventData Data { get { return data; } }
	}

	public class EventData
	{
		public string name;

		public EventData(string name)
		{
			this.name = name;
		}

		public string Name { get { return name; } }
		public float Float { get; set; }
	}
}
