/*
 * Collects bubble requests and shows at most one of them per Process call. Requests whose unit is
 * released are skipped, and one survivor is picked at random. Its text key is localized through
 * LocKit and played by TorroRen. The queue is then emptied whether or not a bubble was shown.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Garvador.Battle
{
	public class BubbleInQueue
	{
		public	Unit 	unit;
		public	string	text;
		public BubbleInQueue(Unit _u, string _t)
		{
			unit	= _u;
			text	= _t;
		}
	}

	public class BubblesManager
	{
		List<BubbleInQueue> listQueue = new List<BubbleInQueue>();
		public BubblesManager()
		{

		}
		public void Push(Unit _unit, string _text)
		{
			BubbleInQueue bubble = new BubbleInQueue(_unit, _text);
			listQueue.Add(bubble);
		}
		public void Process()
		{
			List<BubbleInQueue> resultList = new List<BubbleInQueue>();
			for (int i=0; i<listQueue.Count; i++)
			{
				if (listQueue[i].unit.IsReleased() == true)
				{
					continue;
				}
				resultList.Add(listQueue[i]);
			}
			if (resultList.Count > 0)
			{
				// The integer Random.Range excludes its upper bound, so the index runs from 0 to
				// Count-1.
				int index = Random.Range(0, resultList.Count);
				BubbleInQueue bubble = resultList[index];
				TorroRen.me.PlayFxBubble(bubble.unit, Garvador.System.LocKit.Get(bubble.text, false).text);
			}
			listQueue.Clear();
		}
	}
}
