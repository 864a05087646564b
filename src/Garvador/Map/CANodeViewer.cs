/*
 * Builds a flat quad mesh from a grid of integer cell values. Init sizes the grid, builds the
 * two-colour palette and attaches a new mesh to meshFilter. SetNode writes cell values, and
 * UpdateMesh rebuilds the whole mesh from every nonzero cell; zero cells produce no geometry. Init
 * must run before the other methods, since they use the array and mesh it creates.
 */
using UnityEngine;

namespace Garvador.Map
{
    public class CANodeViewer : MonoBehaviour
    {
        public MeshRenderer meshRenderer;
        public MeshFilter meshFilter;

        Mesh mesh;

        /// <summary>
        /// Row-major cell values: cell (x, y) is stored at index x + y * sizeX.
        /// </summary>
        int[] data;
        int sizeX;
        int sizeY;

        /// <summary>
        /// UpdateMesh reads this palette as dataColor[d - 1], so a nonzero cell must hold 1 (white)
        /// or 2 (light blue).
        /// </summary>
        Color[] dataColor;

        public void Init(int _sizeX, int _sizeY)
        {
            sizeX = _sizeX;
            sizeY = _sizeY;

            data = new int[sizeX * sizeY];
            dataColor = new Color[2];
            dataColor[0] = Color.white;
            dataColor[1] = new Color(0.5f, 0.5f, 1f);

            mesh = new Mesh();
            mesh.name = "map mesh";
            meshFilter.mesh = mesh;

        }

        public void SetNode(int _n, int _v)
        {
            data[_n] = _v;
        }

        /// <summary>
        /// With sizeX 10, cell (3, 2) maps to index 23; x is not checked against sizeX, so an x
        /// past the row end lands in the next row.
        /// </summary>
        public void SetNode(int _x, int _y, int _v)
        {
            data[_x + _y * sizeX] = _v;
        }

        public void UpdateMesh()
        {
            // A first pass counts the nonzero cells so the vertex, uv, colour and index arrays can
            // be sized exactly: four vertices and six indices per filled cell.
            int count = 0;
            for (int c = 0; c < sizeY; c++)
            {
                for (int i = 0; i < sizeX; i++)
                {
                    if (data[i + c * sizeX] != 0)
                    {
                        count++;
                    }
                }
            }

            Vector3[] verts = new Vector3[count * 4];
            Vector2[] uvs = new Vector2[count * 4];
            Color[] colors = new Color[count * 4];
            int[] tris = new int[count * 6];

            int indexV = 0;
            int indexT = 0;
            int vertexCount = 0;
            Vector2 uv00 = new Vector2(0f, 0f);
            Vector2 uv10 = new Vector2(1f, 0f);
            Vector2 uv11 = new Vector2(1f, 1f);
            Vector2 uv01 = new Vector2(0f, 1f);

            // -sizeX / 2 is integer division done before the float conversion, so an odd size is
            // off-centre by half a cell: sizeX 5 gives -2, and the quads span x from -2 to 3.
            float offsetX = -sizeX / 2;
            float offsetY = -sizeY / 2;

            for (int c = 0; c < sizeY; c++)
            {
                for (int i = 0; i < sizeX; i++)
                {
                    int d = data[i + c * sizeX];
                    if (d != 0)
                    {
                        // Each quad's corners run bottom-left, bottom-right, top-right, top-left,
                        // with matching UVs and the cell's palette colour.
                        verts[indexV] = new Vector3(i + offsetX, c + offsetY, 0);
                        colors[indexV] = dataColor[d - 1];
                        uvs[indexV] = uv00;
                        indexV++;
                        verts[indexV] = new Vector3(i + offsetX + 1, c + offsetY, 0);
                        colors[indexV] = dataColor[d - 1];
                        uvs[indexV] = uv10;
                        indexV++;
                        verts[indexV] = new Vector3(i + offsetX + 1, c + 1 + offsetY, 0);
                        colors[indexV] = dataColor[d - 1];
                        uvs[indexV] = uv11;
                        indexV++;
                        verts[indexV] = new Vector3(i + offsetX, c + 1 + offsetY, 0);
                        colors[indexV] = dataColor[d - 1];
                        uvs[indexV] = uv01;
                        indexV++;
                        // Triangles (2,1,0) and (0,3,2) split the quad along its bottom-left to
                        // top-right diagonal; vertexCount is the index of this quad's first
                        // vertex.
                        tris[indexT] = 2 + vertexCount;
                        indexT++;
                        tris[indexT] = 1 + vertexCount;
                        indexT++;
                        tris[indexT] = 0 + vertexCount;
                        indexT++;
                        tris[indexT] = 0 + vertexCount;
                        indexT++;
                        tris[indexT] = 3 + vertexCount;
                        indexT++;
                        tris[indexT] = 2 + vertexCount;
                        indexT++;
                        vertexCount += 4;
                    }
                }
            }

            // Clear drops the old triangles before a possibly shorter vertex array is assigned, so
            // old indices never refer past its end.
            mesh.Clear();
            // 16-bit indices reach only vertex 65535, so 16384 or more filled cells (65536 or more
            // vertices) switch the mesh to 32-bit indices.
            mesh.indexFormat = verts.Length > 65535 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.colors = colors;
            mesh.triangles = tris;
            mesh.RecalculateBounds();
        }

    }
}
