/*
 * Editor entry for a "haveMinionsInAllSquads" condition, edited like the single-unit condition
 * through one standard text input that replaces the stored string and marks it dirty. Unlike that
 * condition, Validate hands the check to ArrayUtils.IsNullOrEmpty instead of always passing.
 */
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HaveUnitInAllSquadsCondition : IEventAction
    {
        private            string     values;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>("haveMinionsInAllSquads", values);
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
            return !ArrayUtils.IsNullOrEmpty(values);
        }
    }
}
