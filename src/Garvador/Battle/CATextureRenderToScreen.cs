/*
 * Builds a two-unit square quad at z 0.01 at start, attaches it through a new mesh filter and
 * renderer, and draws it with the material loaded from Resources.
 */
using UnityEngine;

namespace Garvador.Battle
{ 
    public class CATextureRenderToScreen : MonoBehaviour
    {
        void Start()
        {
            Mesh m = new Mesh();
            float q = 1;
            float Z = 0.01f;

            Vector3[] v = new Vector3[] { new Vector3(-q, -q, Z), new Vector3(q, -q, Z), new Vector3(q, q, Z), new Vector3(-q, q, Z) };
            // The v coordinate runs from 2 on the bottom edge to 1 on the top edge, opposite to
            // the vertex y order.
            Vector2[] u = new Vector2[] { new Vector2(0, 2), new Vector2(1, 2), new Vector2(1, 1), new Vector2(0, 1) };

            m.vertices = v;
            m.uv = u;

            m.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            m.RecalculateNormals();

            MeshFilter mf = gameObject.AddComponent<MeshFilter>();
            mf.mesh = m;

            MeshRenderer meshRenderer = gameObject.AddComponent<MeshRenderer>();
            meshRenderer.material = Resources.Load<Material>("system/finalDrawer");
        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
