using System.Collections.Generic;
using UnityEngine;

namespace Garvador.Battle
{
	/// <summary>
	/// Floating texts over a unit, shown one after another so texts printed in the same frame do
	/// not overlap. Each text is a number prefab of its type, parented here.
	/// </summary>
	public class CAUnitQueueText : MonoBehaviour
	{
		class QueueText
		{
			public string text;
			public UnitInfoText.EType type;
		}

		List<QueueText> listQueue = new List<QueueText>();

		/// <summary>
		/// Seconds between two texts. The first text of an empty queue shows at once.
		/// </summary>
		float timeBetweenTexts = 0.4f;
		float timeToNextText = 0f;

		/// <summary>
		/// Seconds the last text is kept after a released queue runs empty, so it can finish
		/// floating before this object and its texts are destroyed.
		/// </summary>
		float timeToDestroy = 2f;
		bool releaseOnEmpty = false;

		public void PrintText(string _text, UnitInfoText.EType _type)
		{
			listQueue.Add(new QueueText() { text = _text, type = _type });
		}

		public void ReleaseOnEmpty()
		{
			releaseOnEmpty = true;
		}

		void Update()
		{
			float dt = Time.smoothDeltaTime;
			timeToNextText -= dt;
			if (listQueue.Count > 0)
			{
				if (timeToNextText > 0) return;
				QueueText qt = listQueue[0];
				listQueue.RemoveAt(0);
				TorroRen.me.PlayFxString(transform, qt.text, GetPrefab(qt.type));
				timeToNextText = timeBetweenTexts;
			}
			else if (releaseOnEmpty)
			{
				timeToDestroy -= dt;
				if (timeToDestroy <= 0)
					Destroy(gameObject);
			}
		}

		static string GetPrefab(UnitInfoText.EType _type)
		{
			switch (_type)
			{
				case UnitInfoText.EType.DamageCrit: return "fx/CritNumbers";
				case UnitInfoText.EType.Heal: return "fx/HealthNumbers";
				case UnitInfoText.EType.Dread: return "fx/DreadNumbers";
				case UnitInfoText.EType.Buff: return "fx/BuffNumbers";
				case UnitInfoText.EType.Debuff: return "fx/DebuffNumbers";
				default: return "fx/DamageNumbers";
			}
		}
	}
}
