/*
 * Editor entry for a "haveMinion" condition whose value is one free-text unit list. SetAction
 * keeps the incoming text and builds a standard input that replaces it on edit and marks the
 * condition dirty. GetAction returns the text, and Validate accepts anything.
 */
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HaveUnitCondition : IEventAction
    {
        private            string     values;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>("haveMinion", values);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            values = triggerValue;
            inputFieldPrefab.Invoke("Units: ", triggerValue, InputField.ContentType.Standard, parent, (a) =>
            {
                values = a;
                _isDirty = true;
            });
        }

        public bool Validate()
        {
            return true;
        }
    }
}
