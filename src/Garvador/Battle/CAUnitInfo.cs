using UnityEngine;

namespace Garvador.Battle
{
	/// <summary>
	/// Panel over a unit: hp and sanity bars with their numbers, selection and target marks and
	/// the perk icon. Its collider child is what a click on the unit hits. The hp bar moves to the
	/// unit's hp only after StartUpdateHp, so a hit shows on the bar once the attack is over.
	/// </summary>
	public class CAUnitInfo : MonoBehaviour
	{
		public CAHealthBar hpBar;
		public CAHealthBar sanityBar;
		public TextMesh textHp;
		public TextMesh textSanity;
		public GameObject goSelected;
		public GameObject goTarget;
		public CAUnitPerkInfoIcon perkIcon;

		/// <summary>
		/// Share of the whole bar the shown hp moves per second. Die sets 1, so the bar of a
		/// dying unit empties within a second.
		/// </summary>
		public float hpChangeSpeed = 0.5f;

		Unit unit;
		float hpShowed;
		bool updateHp = false;

		public void SetUnit(Unit _unit)
		{
			unit = _unit;
			perkIcon.unitInfo = this;
			hpShowed = GetHpPercent();
			hpBar.SetValue(hpShowed);
		}

		public Unit GetUnit()
		{
			return unit;
		}

		/// <summary>
		/// Runs every frame from the drawer and after the unit's flags change. Negative hp and
		/// sanity show as 0.
		/// </summary>
		public void UpdateInfo()
		{
			textHp.text = "" + Mathf.Max(0, unit.GetHp());
			textSanity.text = "" + Mathf.Max(0, unit.GetSanity());
			sanityBar.SetValue(Mathf.Clamp((float)unit.GetSanity() / (float)unit.GetMaxSanity(), 0f, 1f));
			goSelected.SetActive(unit.bSelected);
			goTarget.SetActive(unit.bAbilityTarget);
			perkIcon.gameObject.SetActive(unit.listPerks.Count > 0);
		}

		public void StartUpdateHp()
		{
			updateHp = true;
		}

		void Update()
		{
			if (!updateHp) return;

			float hpTarget = GetHpPercent();
			float step = hpChangeSpeed * Time.smoothDeltaTime;
			if (Mathf.Abs(hpTarget - hpShowed) <= step)
			{
				hpShowed = hpTarget;
				updateHp = false;
			}
			else if (hpTarget < hpShowed)
			{
				hpShowed -= step;
			}
			else
			{
				hpShowed += step;
			}
			hpBar.SetValue(hpShowed);
		}

		float GetHpPercent()
		{
			return Mathf.Clamp((float)unit.GetHp() / (float)unit.GetMaxHp(), 0f, 1f);
		}
	}
}
