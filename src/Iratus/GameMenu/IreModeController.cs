/*
 * In NoManaMode, disables the alchemy table and talants buttons together with their hover popups,
 * and shows a mana total computed from saved data. In any other mode the object destroys itself.
 * Update rewrites the total whenever the text has been changed by something else.
 */
using Garvador;
using static Garvador.SaveData;
using Garvador.System;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    public class IreModeController : MonoBehaviour
    {
        public Button alchemyTable;
        public Button talants;
        public Text manaTextComponent;
        string manaText;

        void Start()
        {
            if (GameData.Instance().data.gameType == GameType.NoManaMode)
                Init();
            else
                Destroy(gameObject);
        }

        void Init()
        {
            SetButtonInteractable(alchemyTable, false);
            SetButtonInteractable(talants, false);
            SetMana();
        }

        void SetMana()
        {
            // Example: maximumManaIratus 10 and talantsPoint 2 give 10 + 5 * 2 = 20.
            string newMana = (GameData.Instance().data.maximumManaIratus + 5 * GameData.Instance().data.talantsPoint).ToString();
            manaTextComponent.text = newMana;
            // The cached copy lets Update notice when the label has been overwritten.
            manaText = newMana;
        }

        void Update()
        {
            if (manaTextComponent.text != manaText)
            {
                SetMana();
            }
        }

        void SetButtonInteractable(Button button, bool isActive)
        {
            button.interactable = isActive;
            MouseOverScript popup = button.GetComponent<MouseOverScript>();
            // The popup component is optional, so a button without one only has its interactable
            // flag changed.
            if (popup)
                popup.enabled = isActive;
        }
    }
}
