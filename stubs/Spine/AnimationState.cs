// Stand-in for the Spine animation runtime (Spine): AnimationState, AnimationStateData and
// TrackEntry, written from the game's calls. Nothing is posed or drawn, but the timeline is real:
// Update advances each track, fires Event for the animation's events as their times pass and
// Complete when a one-shot animation reaches its duration (once) or a looping one ends a loop.
// ClearComplete is no stock member: the game's runtime has it to drop every Complete handler.
using System;
using System.Collections.Generic;

namespace Spine
{
	public class AnimationStateData
	{
		internal SkeletonData skeletonData;

		public AnimationStateData(SkeletonData skeletonData)
		{
			if (skeletonData == null)
			{
				throw new ArgumentNullException("skeletonData", "skeletonData cannot be null.");
			}
			this.skeletonData = skeletonData;
		}

		public SkeletonData SkeletonData { get { return skeletonData; } }
	}

	public class AnimationState
	{
		public delegate void TrackEntryDelegate(TrackEntry trackEntry);
		public delegate void TrackEntryEventDelegate(TrackEntry trackEntry, Event e);

		public event TrackEntryDelegate Complete;
		public event TrackEntryEventDelegate Event;

		AnimationStateData data;
		readonly ExposedList<TrackEntry> tracks = new ExposedList<TrackEntry>();

		public AnimationState(AnimationStateData data)
		{
			if (data == null)
			{
				throw new ArgumentNullException("data", "data cannot be null.");
			}
			this.data = data;
		}

		public AnimationStateData Data { get { return data; } }
		public ExposedList<TrackEntry> Tracks { get { return tracks; } }

		/// <summary>Starts the animation on the track from its beginning, replacing what played there.</summary>
		public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
		{
			Animation animation = data.skeletonData.FindAnimation(animationName);
			while (tracks.Count <= trackIndex)
			{
				tracks.Add(null);
			}
			TrackEntry entry = new TrackEntry();
			entry.animation = animation;
			entry.loop = loop;
			tracks.Items[trackIndex] = entry;
			return entry;
		}

		/// <summary>The entry playing on the track, or null.</summary>
		public TrackEntry GetCurrent(int trackIndex)
		{
			return trackIndex < tracks.Count ? tracks.Items[trackIndex] : null;
		}

		public void ClearTrack(int trackIndex)
		{
			if (trackIndex < tracks.Count)
			{
				tracks.Items[trackIndex] = null;
			}
		}

		public void ClearTracks()
		{
			for (int i = 0; i < tracks.Count; i++)
			{
				tracks.Items[i] = null;
			}
		}

		/// <summary>Drops every Complete handler.</summary>
		public void ClearComplete()
		{
			Complete = null;
		}

		/// <summary>Advances every track by delta seconds times the entry's timeScale, then raises
		/// what that step passed, in time order: events, and Complete at the end of the animation or
		/// of a loop. Handlers may replace tracks; what was already passed is still raised.</summary>
		public void Update(float delta)
		{
			List<KeyValuePair<TrackEntry, Event>> passed = new List<KeyValuePair<TrackEntry, Event>>();
			for (int i = 0; i < tracks.Count; i++)
			{
				TrackEntry entry = tracks.Items[i];
				if (entry != null)
				{
					entry.Advance(delta, passed);
				}
			}
			// A null event stands for Complete.
			foreach (KeyValuePair<TrackEntry, Event> p in passed)
			{
				if (p.Value == null)
				{
					Complete?.Invoke(p.Key);
				}
				else
				{
					Event?.Invoke(p.Key, p.Value);
				}
			}
		}
	}

	public class TrackEntry
	{
		internal Animation animation;
		internal bool loop;
		internal float trackTime;
		/// <summary>The track time at the end of the previous update; -1 before the first one, so
		/// events at time 0 fire.</summary>
		internal float trackLast = -1f;
		public float timeScale = 1f;

		public Animation Animation { get { return animation; } }
		public float TrackTime { get { return trackTime; } set { trackTime = value; } }
		public float AnimationEnd { get { return animation.duration; } }

		internal void Advance(float delta, List<KeyValuePair<TrackEntry, Event>> passed)
		{
			float last = trackLast;
			trackTime += delta * timeScale;
			float now = trackTime;
			trackLast = now;
			float duration = animation.duration;
			if (loop && duration > 0f)
			{
				float lastWrapped = last < 0f ? -1f : last % duration;
				float nowWrapped = now % duration;
				// As in Spine, a loop ends at most once an update, and not on the first one.
				bool wrapped = last >= 0f && Math.Floor(now / duration) > Math.Floor(last / duration);
				if (wrapped)
				{
					AddEvents(lastWrapped, duration, passed);
					passed.Add(new KeyValuePair<TrackEntry, Event>(this, null));
					AddEvents(-1f, nowWrapped, passed);
				}
				else
				{
					AddEvents(lastWrapped, nowWrapped, passed);
				}
			}
			else
			{
				AddEvents(Math.Min(last, duration), Math.Min(now, duration), passed);
				if (now >= duration && last < duration)
				{
					passed.Add(new KeyValuePair<TrackEntry, Event>(this, null));
				}
			}
		}

		/// <summary>Adds the events whose time is in (from, to], in time order.</summary>
		void AddEvents(float from, float to, List<KeyValuePair<TrackEntry, Event>> passed)
		{
			List<Event> due = new List<Event>();
			foreach (Event e in animation.events)
			{
				if (e.time > from && e.time <= to)
				{
					due.Add(e);
				}
			}
			due.Sort((a, b) => a.time.CompareTo(b.time));
			foreach (Event e in due)
			{
				passed.Add(new KeyValuePair<TrackEntry, Event>(this, e));
			}
		}

		/// <summary>The animation's name: the game compares it to tell which animation completed.</summary>
		public override string ToString()
		{
			return animation == null ? "<none>" : animation.name;
		}
	}
}
