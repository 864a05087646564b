/*
 * Parameterless "once" condition: GetAction returns the key with an empty value and SetAction
 * builds no inputs, so the condition never becomes dirty; Validate always passes.
 */
using Garvador.Map;
using UnityEngine;

namespace EventEditor
{
    public class OnceCondition : IEventAction
    {
        public bool isDirty
        {
            get { return false; }
        }
        
        public System.Collections.Generic.KeyValuePair<string, string> GetAction()
        {
            return new System.Collections.Generic.KeyValuePair<string, string>("once", string.Empty);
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
