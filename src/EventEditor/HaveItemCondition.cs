/*
 * Editor entry for a "haveItem" condition holding one free-text list of item types. The string is
 * copied from the trigger value, replaced by each edit in the standard input field and returned as
 * is by GetAction; Validate never rejects it.
 */
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HaveItemCondition : IEventAction
    {
        private            string     values;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>("haveItem", values);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            // No parsing or trimming: the incoming string is what GetAction returns until the user
            // edits it.
            values = triggerValue;
            // This callback stores the text and marks the condition dirty.
            inputFieldPrefab.Invoke("Items types: ", triggerValue, InputField.ContentType.Standard, parent,
                                    (a) => { values = a; _isDirty = true; });
        }

        public bool Validate()
        {
            return true;
        }
    }
}
