/*
 * A hover hint that always shows a fixed header and description. With neddGetLocOnStart set, both
 * are treated as localization keys and replaced with their text once, in Awake.
 */
using Garvador;
using Garvador.System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Iratus.GameMenu
{
    public class CAUiPopupShowing : AHintable
    {
        public string header;
        public string desc;
        public bool neddGetLocOnStart;

        private void Awake()
        {
            if (neddGetLocOnStart)
            {
                // Empty fields are left as they are instead of being looked up.
                if (!header.IsNullOrEmpty())
                    header = LocKit.Get(header, false).text;
                if (!desc.IsNullOrEmpty())
                    desc = LocKit.Get(desc, false).text;
            }
        }

        public override bool shouldHint => true;

        /// <summary>
        /// Values set here replace the fields as given, without localization.
        /// </summary>
        public void Init(string header, string description)
        {
            this.header = header;
            this.desc = description;
        }

        protected override string GetHintDesc()
        {
            return desc;
        }

        protected override string GetHintHeader()
        {
            return header;
        }
        
        private void OnDisable()
        {
            // popupWindow comes from AHintable and may not exist yet, so it is checked first.
            if (popupWindow)
                popupWindow.Hide();
        }
    }
}
