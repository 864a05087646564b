/*
 * Builds the editor background as one quad centred on the origin, sizeX by sizeY world units at z
 * 10, with UVs running from 0 to the size so a wrapping texture repeats once per cell. A 128×128
 * map spans -64..64, which matches the editor's SizeX/2 cell offset.
 */
using UnityEngine;
using Garvador.System;

namespace Garvador.Map
{
  public class CAEditorFon : MonoBehaviour
  {
    public MeshRenderer meshRenderer;
    public MeshFilter meshFilter;
    
    private Mesh mesh;

    public void Init(int _sizeX, int _sizeY)
    {
      Vector3[] vertices = new Vector3[4];
      Vector2[] uv = new Vector2[4];
      int[] indices = new int[6];

      float zPos = 10.0f;
      float halfSizeX = _sizeX * 0.5f;
      float halfSizeY = _sizeY * 0.5f;

      vertices[0] = new Vector3(-halfSizeX, -halfSizeY, zPos);
      uv[0] = new Vector2(0, 0);
      vertices[1] = new Vector3(halfSizeX, -halfSizeY, zPos);
      uv[1] = new Vector2(_sizeX, 0);
      vertices[2] = new Vector3(halfSizeX, halfSizeY, zPos);
      uv[2] = new Vector2(_sizeX, _sizeY);
      vertices[3] = new Vector3(-halfSizeX, halfSizeY, zPos);
      uv[3] = new Vector2(0, _sizeY);

      // Both triangles wind clockwise when viewed looking along +z, which Unity renders as
      // front-facing.
      indices[0] = 2;
      indices[1] = 1;
      indices[2] = 0;
      indices[3] = 0;
      indices[4] = 3;
      indices[5] = 2;

      mesh = new Mesh();
      mesh.name = "Editor fon";
      mesh.vertices = vertices;
      mesh.uv = uv;
      mesh.triangles = indices;
      mesh.RecalculateBounds();

      meshFilter.mesh = mesh;
    }
  }
}
