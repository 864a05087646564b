/*
 * Each frame, also in edit mode, paints every TextMesh under this object childsColor, then gives
 * this object's own TextMesh the main color.
 */
using UnityEngine;
using UnityEngine.UI;
using Garvador.System;

namespace Garvador.Battle
{
    [ExecuteInEditMode]
    public class CAMeshTextColor : MonoBehaviour
    {

        public Color color = Color.red;
        public Color childsColor = Color.white;

        TextMesh[] textMeshes;

        void Start()
        {
            textMeshes = this.GetComponentsInChildren<TextMesh>();
        }

        void Update()
        {

            // color setups
            for (int i = 0; i < textMeshes.Length; i++)
            {
                textMeshes[i].color = childsColor;
            }

            // This must follow the loop, because the cached array also holds this object's own
            // mesh.
            GetComponent<TextMesh>().color = color;

        }

    }
}
