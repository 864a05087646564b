/*
 * Editor entry for a "hitMinion" action whose value packs a minion sid and a damage amount as
 * "sid.damage". SetAction splits the value and offers a dropdown of non-enemy unit sids plus an
 * integer damage input; each callback updates its part and marks the action dirty. GetAction joins
 * the parts again, and Validate needs both to be non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class HitEvent : IEventAction
    {
        private            string     minionSid;
        private            string     damage;
        private            bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }


        public KeyValuePair<string, string> GetAction()
        {
            return new KeyValuePair<string, string>("hitMinion", minionSid + "." + damage);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            // Example: "s1.5" gives sid "s1" and damage "5"; an empty value is replaced by two
            // empty parts.
            var splitted = triggerValue.Split('.');
            if (string.IsNullOrEmpty(splitted[0]))
                splitted = new[] {string.Empty, string.Empty};
            minionSid = splitted[0];
            damage = splitted[1];
            var minionList = Configs.GetUnitList().Where(unit => unit.enemy == false).Select(unit => unit.sid).ToList();
            // The dropdown reports an index into minionList, the same list captured here, so the
            // sid is read from it.
            dropdownPrefab.Invoke("Minion: ", minionList, splitted[0], parent,
                                  (a) => { minionSid = minionList[a]; _isDirty = true; });
            inputFieldPrefab.Invoke("Damage: ", splitted[1], InputField.ContentType.IntegerNumber, parent,
                                    (a) =>
                                    {
                                        damage = a;
                                        _isDirty = true;
                                    });
        }

        public bool Validate()
        {
            return damage.Length > 0 && minionSid.Length > 0;
        }
    }
}
