/*
 * Shows or hides a lock icon on a list cell and sets the cell's hint to a red localized
 * unavailable message while it is locked. When checking is requested, only cells at sibling index
 * 4 or later are locked.
 */
using UnityEngine;
using UnityEngine.UI;
using Garvador;
using Garvador.System;

namespace Iratus.GameMenu
{
    

    public class LockCell : MonoBehaviour
    {
        public Image lockImage;

        public UnitInScroll popupShowing;

        public void Lock(bool isActive)
        {
            lockImage.enabled = isActive;
            popupShowing.ChangeHint(isActive, isActive ? $"<color=red>{LocKit.Get("demoUnavalaibleMinion_desc").text}</color>" : string.Empty, string.Empty);
        }

        public void CheckLock(bool needCheck)
        {
            if(!needCheck)
            {
                Lock(false);
                return;
            }
            // Indexes 0 to 3 stay open, so the fifth child (index 4) is the first one locked.
            Lock(transform.GetSiblingIndex() >= 4);
        }
    }
}
