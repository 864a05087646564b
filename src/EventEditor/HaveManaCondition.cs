/*
 * Editor entry for a "haveMana" condition with one mana count kept as text. SetAction copies the
 * value and builds an integer-only input whose callback replaces it and sets the dirty flag.
 * GetAction returns the text, and Validate requires it to be non-empty.
 */
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HaveManaCondition : IEventAction
    {
        private            string     manaCount;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>("haveMana", manaCount);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            manaCount = triggerValue;
            inputFieldPrefab.Invoke("Mana count: ", triggerValue, InputField.ContentType.IntegerNumber, parent,
                                    (a) =>
                                    {
                                        manaCount = a;
                                        _isDirty = true;
                                    });
        }

        public bool Validate()
        {
            // Only emptiness is checked, so an empty starting value stays invalid until a number
            // is typed.
            return manaCount.Length > 0;
        }
    }
}
