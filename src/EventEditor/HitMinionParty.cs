/*
 * Editor entry for a "hitMinionParty" action whose value is one damage amount kept as text.
 * SetAction copies it and builds an integer input that replaces it and sets the dirty flag.
 * GetAction returns it, and Validate requires it to be non-empty.
 */
using System.Collections.Generic;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HitMinionParty : IEventAction
    {
        private            string     damage;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }

        public KeyValuePair<string, string> GetAction()
        {
            return new KeyValuePair<string, string>("hitMinionParty", damage);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            damage = triggerValue;
            inputFieldPrefab.Invoke("Damage: ", triggerValue, InputField.ContentType.IntegerNumber, parent, (a) =>
            {
                damage = a;
                _isDirty = true;
            });
        }

        public bool Validate()
        {
            return damage.Length > 0;
        }
    }
}
