/*
 * Serializable record naming a blueprint, its items and a craftable flag.
 */
using System;
using UnityEngine;

namespace Iratus.GameMenu
{
    [Serializable]
    public class Blueprint
    {
        public string sid;
        public string[] items;
        public bool isCraftable;
    }
}
