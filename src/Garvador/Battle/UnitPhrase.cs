
/*
 * Pairs a unit with a phrase config and takes its priority from the phrase type config, leaving 0
 * if there is none; CompareByPriprity sorts higher priority first.
 */
namespace Garvador.Battle
{
	public class UnitPhrase
	{
		public Unit unit;
		public UnitCPhrase config;
		public int priority;
		public int lastSayTurn = -100;

		public UnitPhrase( Unit _unit, UnitCPhrase _config )
		{
			unit = _unit;
			config = _config;
			PhraseTypeConfig config2 = Configs.PhraseType( config.type );
			if ( config2 != null )
			{
				priority = config2.priority;
			}
		}

		static public int CompareByPriprity( UnitPhrase _a, UnitPhrase _b )
		{
			return _b.priority - _a.priority;
		}
	}
}
