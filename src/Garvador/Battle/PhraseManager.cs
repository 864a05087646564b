using System.Collections.Generic;

namespace Garvador.Battle
{
	/// <summary>
	/// Collects the phrases units want to say during a step. Process shows the one of highest
	/// priority in a speech bubble and discards the rest, as BubblesManager does for bubbles.
	/// </summary>
	public class PhraseManager
	{
		/// <summary>
		/// A phrase said in round N can be said again from round N + roundsToRepeat.
		/// </summary>
		const int roundsToRepeat = 2;

		List<UnitPhrase> listQueue = new List<UnitPhrase>();

		public void Push(UnitPhrase _phrase)
		{
			listQueue.Add(_phrase);
		}

		public bool IsHavePhrases()
		{
			return listQueue.Count > 0;
		}

		/// <summary>
		/// Phrases of units that are released or dead, and phrases said too recently, are skipped
		/// in favour of the next by priority.
		/// </summary>
		public void Process()
		{
			listQueue.Sort(UnitPhrase.CompareByPriprity);
			int iRound = TorroRen.me.GetCurrentRound();
			for (int i = 0; i < listQueue.Count; i++)
			{
				UnitPhrase phrase = listQueue[i];
				if (phrase.unit.IsReleased() || phrase.unit.GetHp() <= 0) continue;
				if (iRound - phrase.lastSayTurn < roundsToRepeat) continue;

				phrase.lastSayTurn = iRound;
				TorroRen.me.PlayFxBubble(phrase.unit, Garvador.System.LocKit.Get(phrase.config.text, false).text);
				break;
			}
			listQueue.Clear();
		}
	}
}
