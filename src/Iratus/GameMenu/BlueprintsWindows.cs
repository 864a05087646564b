/*
 * Serializable bundle of the crafting screen's panels and stat windows, passed to
 * CraftWindowController.Init and on to each craft window; isActive is left out of serialization.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Iratus.GameMenu
{
    [Serializable]
    public class BlueprintsWindows
    {
        public RectTransform blueprintsLeftMenu;
        public RectTransform recipeMenu;
        public RectTransform activeElement;

        [NonSerialized]
        public bool isActive = false;

        public StatWindow unitStatsWindow;
        public AlchemyWindow alchemyWindow;
        public ReadyUnitStatWindow unitWindow;
        public IratusWindow iratusWindow;
    }
}
