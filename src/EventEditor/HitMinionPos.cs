/*
 * Editor entry for a "hitMinionPos" action that stores a position and a damage amount as
 * "pos.damage". SetAction parses the position to an int, offers positions -1 to 3 in a dropdown
 * and takes damage in an integer input; the callbacks update the fields and mark the action dirty.
 * Validate checks only the damage text.
 */
using System;
using System.Collections.Generic;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HitMinionPos : IEventAction
    {
        private            int        minionPos;
        private            string     damage;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public KeyValuePair<string, string> GetAction()
        {
            return new KeyValuePair<string, string>("hitMinionPos", minionPos + "." + damage);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            var splitted = triggerValue.Split('.');
            // An empty value defaults to position "0", so int.Parse has a number to read; damage
            // starts blank.
            if (string.IsNullOrEmpty(splitted[0]))
                splitted = new[] {"0", string.Empty};
            minionPos = int.Parse(splitted[0]);
            damage = splitted[1];
            dropdownPrefab.Invoke("Position: ", new List<string> {"-1", "0", "1", "2", "3"}, splitted[0], parent,
                                  (a) =>
                                  {
                                      // Maps the index to a position: the list starts at "-1", so
                                      // index 0 gives -1 and index 4 gives 3.
                                      minionPos = a - 1;
                                      _isDirty  = true;
                                  });
            inputFieldPrefab.Invoke("Damage: ", splitted[1], InputField.ContentType.IntegerNumber, parent,
                                    (a) =>
                                    {
                                        damage   = a;
                                        _isDirty = true;
                                    });
        }

        public bool Validate()
        {
            return damage.Length > 0;
        }
    }
}
