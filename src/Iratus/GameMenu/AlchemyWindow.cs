/*
 * Shows a panel with four alchemy buttons. Each button is enabled only if its talent is open, and
 * each gets a hover description with the operation's base number reduced by a discount.
 */
using Garvador;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    public class AlchemyWindow : MonoBehaviour
    {
        public Button calcinationWindow;
        public Button distillationWindow;
        public Button transmutationWindow;
        public Button extractionWindow;
        
        public void Hide()
        {
            gameObject.SetActive(false);
        }

        public void SetTarget(string headerText, int decreaseBaseCost)
        {
            gameObject.SetActive(true);
            // Each description formats BASE_NUM minus decreaseBaseCost into the operation's
            // DESCRIPTION. If BASE_NUM were 5 and the discount 2, 3 would be inserted. The number
            // is not clamped, so it can go negative.
            SetButton(calcinationWindow, "calcination", string.Format(Calcination.DESCRIPTION, Calcination.BASE_NUM - decreaseBaseCost));
            SetButton(distillationWindow, "distillation", string.Format(Distillation.DESCRIPTION, Distillation.BASE_NUM - decreaseBaseCost));
            SetButton(transmutationWindow, "transmutation", string.Format(Transmutation.DESCRIPTION, Transmutation.BASE_NUM - decreaseBaseCost));
            SetButton(extractionWindow, "extraction", string.Format(Extraction.DESCRIPTION, Extraction.BASE_NUM - decreaseBaseCost));
        }

        private void SetButton(Button button, string key, string description)
        {
            // The key must match the talent identifier, and each button must carry a
            // CAUiPopupShowing component.
            button.interactable = GameData.Instance().IsTalantOpen(key);
            button.GetComponent<CAUiPopupShowing>().desc = description;
        }
    }
}
