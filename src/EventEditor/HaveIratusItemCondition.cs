/*
 * Editor entry for a "haveIratusItem" condition whose value is one free-text field of item types,
 * kept exactly as typed. SetAction stores the incoming value and builds a standard input whose
 * callback overwrites it. GetAction returns the text unchanged, and Validate accepts any text,
 * even an empty one.
 */
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HaveIratusItemCondition : IEventAction
    {
        private            string     values;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>("haveIratusItem", values);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            // Cleared first, so only edits made after the field is built mark the condition dirty.
            _isDirty = false;
            values = triggerValue;
            // This callback stores the text and sets the dirty flag.
            inputFieldPrefab.Invoke("Items types: ", triggerValue, InputField.ContentType.Standard, parent,
                                    (a) => { values = a; _isDirty = true; });
        }

        public bool Validate()
        {
            return true;
        }
    }
}
