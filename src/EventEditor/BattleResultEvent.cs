/*
 * Edits a battle-result event action whose value holds two sub-event numbers joined by '/', the
 * win number first and the loose number second. SetAction parses the stored value, fills both
 * fields and builds two integer input fields whose callbacks write the new text back and mark the
 * action dirty. GetAction joins the fields again, and Validate needs both to be non-empty.
 */
using System;
using System.Collections.Generic;
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class BattleResultEvent : IEventAction
    {
        private string     winEventNumber;
        private string     looseEventNumber;
        private bool       _isDirty;
        public bool isDirty { get { return _isDirty; } }

        public KeyValuePair<string, string> GetAction()
        {
            return new KeyValuePair<string, string>("battleResult", winEventNumber + "/" + looseEventNumber);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            // Example: "12/15" gives win "12" and loose "15"; an empty value is replaced by two
            // empty parts, so both inputs start blank.
            var splitted = triggerValue.Split('/');
            if (string.IsNullOrEmpty(splitted[0]))
                splitted = new[] {string.Empty, string.Empty};
            winEventNumber = splitted[0];
            looseEventNumber = splitted[1];
            inputFieldPrefab.Invoke("Win subEvent: ", splitted[0], InputField.ContentType.IntegerNumber, parent, (a) =>
            {
                winEventNumber = a;
                _isDirty       = true;
            });
            inputFieldPrefab.Invoke("Loose subEvent: ", splitted[1], InputField.ContentType.IntegerNumber, parent, (a) =>
            {
                looseEventNumber = a;
                _isDirty         = true;
            });
        }

        public bool Validate()
        {
            return winEventNumber.Length > 0 && looseEventNumber.Length > 0;
        }
    }
}
