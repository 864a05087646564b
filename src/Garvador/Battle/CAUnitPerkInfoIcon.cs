using UnityEngine;

namespace Garvador.Battle
{
	/// <summary>
	/// Perk icon of a unit's info panel; hovering its collider shows the perks of the panel's unit.
	/// </summary>
	public class CAUnitPerkInfoIcon : MonoBehaviour
	{
		public CAUnitInfo unitInfo;
	}
}
