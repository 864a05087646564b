namespace Garvador.Battle
{
    /// <summary>
    /// Floating text over a unit, printed through Unit.PrintText.
    /// </summary>
    public class UnitInfoText
    {
        /// <summary>
        /// What the text reports, which picks how it is drawn.
        /// </summary>
        public enum EType
        {
            Damage,
            DamageCrit,
            Heal,
            Dread,
            Buff,
            Debuff
        }
    }
}
