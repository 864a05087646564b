using UnityEngine;

namespace Garvador.Battle
{
	/// <summary>
	/// Arrows over a unit that show how an ability moves it: Show for the caster's own move
	/// (casterForwardN, casterBackN), ShowTarget for the target's (enemyForwardN, enemyBackN).
	/// The arrows are drawn for the player's side, where forward is toward slot 3; an enemy's
	/// marker is mirrored, as its forward is toward slot 4.
	/// </summary>
	public class CAUnitMoveDir : MonoBehaviour
	{
		/// <summary>
		/// Element i is the arrow for a move of i + 1 slots.
		/// </summary>
		public GameObject[] goForward;
		public GameObject[] goBack;

		public void Init(Unit _unit)
		{
			if (_unit.IsEnemy())
			{
				Vector3 scale = transform.localScale;
				scale.x = -scale.x;
				transform.localScale = scale;
			}
			Hide();
		}

		public void Show(UnitAbility _ability)
		{
			ShowMove(_ability, "casterForward", "casterBack");
		}

		public void ShowTarget(UnitAbility _ability)
		{
			ShowMove(_ability, "enemyForward", "enemyBack");
		}

		public void Hide()
		{
			gameObject.SetActive(false);
		}

		/// <summary>
		/// Mechanic names end in the number of slots, 1 to 3. Nothing is shown when the ability
		/// has no such mechanic.
		/// </summary>
		void ShowMove(UnitAbility _ability, string _forward, string _back)
		{
			int iForward = 0;
			int iBack = 0;
			foreach (string mech in _ability.configBalance.mechanics)
			{
				for (int n = 1; n <= 3; n++)
				{
					if (mech == _forward + n) iForward = n;
					if (mech == _back + n) iBack = n;
				}
			}

			for (int i = 0; i < goForward.Length; i++)
				goForward[i].SetActive(i == iForward - 1);
			for (int i = 0; i < goBack.Length; i++)
				goBack[i].SetActive(i == iBack - 1);

			gameObject.SetActive(iForward > 0 || iBack > 0);
		}
	}
}
