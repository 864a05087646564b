/*
 * Picks the prince's action from the number of living units at enemy positions. When more than one
 * is alive and the turnToArmy countdown has run out, it uses slot 0 and resets the countdown to 3.
 * Otherwise, with more than one alive, it alternates slot 2 and slot 1, starting with slot 2. When
 * alone, it always uses slot 1.
 */
namespace Garvador.Battle
{
    public class UnitAiPrince : UnitAi
    {
        /// <summary>
        /// This starts at 0, so the first action that has allies uses slot 0. After the reset to 3,
        /// slot 0 comes back on the third action after that.
        /// </summary>
        int turnToArmy;
        bool standNow = true;
        public UnitAiPrince() : base()
        {
        }

        public override void OnStartAction()
        {
            int abPrincipeIntervation = 0;
            int abPrincipeStory = 1;
            int abPrincipeExtraction = 2;
            Unit[] units = TorroRen.me.GetLifeUnitsByPos(TorroRen.indexesPosEnemies);
            --turnToArmy;
            if (turnToArmy <= 0 && units.Length > 1)
            {
                UseAbility(abPrincipeIntervation);
                turnToArmy = 3;
            }
            else if (units.Length > 1) // Если много союзников
            {
                if (standNow)
                {
                    UseAbility(abPrincipeExtraction);
                }
                else
                {
                    UseAbility(abPrincipeStory);
                }
                // The toggle only flips in this branch, so turns spent on slot 0 or spent alone do
                // not move the alternation.
                standNow = !standNow;
            }
            else
            {
                UseAbility(abPrincipeStory);
            }
        }
    }
}
