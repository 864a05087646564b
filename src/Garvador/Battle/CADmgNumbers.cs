using UnityEngine;

namespace Garvador.Battle
{
    /// <summary>
    /// Floating number of an fx prefab (damage, heal), drawn by a TextMesh.
    /// </summary>
    public class CADmgNumbers : MonoBehaviour
    {
        public TextMesh textMesh;

        public void SetText(string _text)
        {
            // Child meshes (the copies CAMeshTextColor colours) show the same text.
            foreach (TextMesh mesh in textMesh.GetComponentsInChildren<TextMesh>())
            {
                mesh.text = _text;
            }
        }
    }
}
