/*
 * Placeholder action with no data: GetAction returns an empty key and an empty value, SetAction
 * builds no inputs, isDirty is always false and Validate always passes.
 */
using Garvador.Map;
using UnityEngine;

namespace EventEditor
{
    public class NoCondition : IEventAction
    {
        public bool isDirty            { get { return false; } }

        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>(string.Empty, string.Empty);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
        }

        public bool Validate()
        {
            return true;
        }
    }
}
