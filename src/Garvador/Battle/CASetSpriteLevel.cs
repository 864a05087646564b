/*
 * Pushes the chosen sorting layer name and order onto this object's renderer at start, and again
 * whenever UpdateLevels is called.
 */
using UnityEngine;

namespace Garvador.Battle
{ 
    [ExecuteInEditMode]
    public class CASetSpriteLevel : MonoBehaviour
    {
        public int order;
        public string layer = "Default";

        void Start()
        {
            UpdateLevels();
        }

        public void UpdateLevels()
        {
            Renderer rendr = GetComponent<Renderer>();

            rendr.sortingLayerName = layer;
            rendr.sortingOrder = order;
            
        }
    }
}
