/*
 * Editor entry for a "startBattle" action whose value is "battleSid.arena". SetAction splits the
 * value, offers a dropdown of configured battle sids and a text input for the arena, and both
 * edits mark the action dirty. Validate needs a non-empty arena and a battle sid that exists in
 * the battle config.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Garvador;
using Garvador.Map;
using UnityEngine;
using UnityEngine.UI;

namespace EventEditor
{
    public class StartBattleEvent : IEventAction
    {
        private            string arena;
        private            string battleSid;

        private            bool   _isDirty;

        public bool isDirty { get { return _isDirty; } }

        public KeyValuePair<string, string> GetAction()
        {
            return new KeyValuePair<string, string>("startBattle", battleSid + "." + arena);
        }

        public void SetAction(string triggerValue, Transform parent, InputFieldInstantiate inputFieldPrefab,
                              DropdownInstantiate dropdownPrefab)
        {
            _isDirty = false;
            var splitted = triggerValue.Split('.');
            if (string.IsNullOrEmpty(splitted[0]))
                splitted = new[] { string.Empty, string.Empty };
            // The dropdown callback indexes this same list, so selections are read from the
            // snapshot taken here.
            var battles = Configs.ListBattles().Select(b => b.sid).ToList();
            battleSid = splitted[0];
            arena = splitted[1];

            dropdownPrefab.Invoke("Battle sid: ", battles, splitted[0], parent, (a) =>
            {
                battleSid = battles[a];
                _isDirty = true;
            });
            // Arena edits go through SetArena, which sets the dirty flag.
            inputFieldPrefab.Invoke("Arena: ", splitted[1], InputField.ContentType.Standard, parent, SetArena);
        }

        private void SetArena(string newSid)
        {
            arena = newSid;
            _isDirty = true;
        }

        public bool Validate()
        {
            // Validate queries the config again, so a starting battle sid that is not present in
            // the config fails even if it was never edited.
            return arena.Length > 0 && Configs.ListBattles().Any(a => a.sid == battleSid);
        }
    }
}
