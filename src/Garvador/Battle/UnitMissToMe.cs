/*
 * Pairs a unit with a count that starts at one.
 */
namespace Garvador.Battle
{
    public class UnitMissToMe
    {
        public Unit unit;
        public int count = 1;
    }
}
