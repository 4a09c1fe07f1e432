/*
 * Sets a quad's UVs so it shows the part of the m_back sprite's texture lying directly behind it.
 * Each vertex is mapped into the sprite's local space, divided by the sprite size and shifted by
 * the pivot. The mapping runs once, in Start.
 */
using UnityEngine;

public class CopyTextureRectQuad : MonoBehaviour
{
  public SpriteRenderer m_back;
  public Vector2 m_backPivot = Vector2.one * 0.5f;

  // Use this for initialization
  void Start ()
  {
    CalculateTextureCoordinates ();
  }

  void CalculateTextureCoordinates()
  {
    MeshFilter meshFilter = GetComponent<MeshFilter>();

    // Expects a four-vertex quad; only indices 0 to 3 are written.
    Vector2[] uvArray = meshFilter.mesh.uv;
    Vector2[] uvArray2 = new Vector2[4];
    Vector3[] vertices = meshFilter.mesh.vertices;
    
    // Expresses each vertex's world position in m_back's local space, where the sprite's bounds
    // are measured.
    uvArray[0] = m_back.transform.InverseTransformPoint(transform.TransformPoint(vertices[0]));
    uvArray[1] = m_back.transform.InverseTransformPoint(transform.TransformPoint(vertices[1]));
    uvArray[2] = m_back.transform.InverseTransformPoint(transform.TransformPoint(vertices[2]));
    uvArray[3] = m_back.transform.InverseTransformPoint(transform.TransformPoint(vertices[3]));
    
    uvArray2[0] = Vector2.zero;                     // x, y
    uvArray2[1] = Vector2.one;                      // width, height
    uvArray2[2] = Vector2.right;                    // x rotate
    uvArray2[3] = Vector2.up;                       // x rotate
    
    Vector3 size = m_back.sprite.bounds.size;
    Vector2 pivot = m_backPivot;

    // Normalises by sprite size and adds the pivot: with size 4 by 2 and pivot (0.5, 0.5), a
    // vertex at (1, -0.5) gives (0.75, 0.25).
    for (int i = 0; i < uvArray.Length; ++i)
    {
      uvArray[i].x /= size.x;
      uvArray[i].y /= size.y;
      uvArray[i] += pivot;
    }
    
    meshFilter.mesh.uv = uvArray;
    // The second UV channel gets fixed corner values that do not depend on position.
    meshFilter.mesh.uv2 = uvArray2;
  }
}
