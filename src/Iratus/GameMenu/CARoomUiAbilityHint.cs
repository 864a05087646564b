/*
 * Shows an ability popup while the pointer is over this element, using the ability at abilityIndex
 * from both the system and balance configs for unitSid. stat and unitSid are set from code, since
 * they are not serialized. Until both are set, hovering does nothing.
 */
using System.Linq;
using Garvador;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Iratus.GameMenu
{
    public class CARoomUiAbilityHint : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private CAUiAbilityPopupInfo popupWindow;
    
        [System.NonSerialized]
        public Garvador.Battle.UnitStat stat;
        [System.NonSerialized]
        public string unitSid;
        public int abilityIndex;
        public bool needRewritePos;
        public Transform hintCanvas;

        void Start()
        {
            // Prefers the camera named "CameraMapUI" and falls back to Camera.main.
            var mapCamera = Camera.allCameras.FirstOrDefault(c => c.name == "CameraMapUI");
            if (!mapCamera)
                mapCamera = Camera.main;
            popupWindow = CAUiAbilityPopupInfo.Init(mapCamera, hintCanvas, false);
        }
    
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (stat == null || unitSid.IsNullOrEmpty()) 
                return;
            // abilityIndex must be valid in both config lists, or the lookup throws.
            popupWindow.Show(stat, Configs.UnitSystem(unitSid).abilities[abilityIndex], Configs.UnitBalance(unitSid).abilities[abilityIndex], null);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            popupWindow.Hide();
        }

        /// <summary>
        /// Hides the popup when the element is disabled, since no exit event fires after that.
        /// </summary>
        private void OnDisable()
        {
            popupWindow.Hide();
        }
    }
}
