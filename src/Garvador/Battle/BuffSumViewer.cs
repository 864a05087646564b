using System.Collections.Generic;

namespace Garvador.Battle
{
	/// <summary>
	/// Shows the buffs behind one status icon over a unit in the shared buff tooltip, which sums
	/// buffs of the same config into one row.
	/// </summary>
	public static class BuffSumViewer
	{
		public static void Show(Unit _unit, List<UnitBuff> _listBuffs)
		{
			CAUiBuffInfo.me.Setup(_listBuffs);
		}
	}
}
