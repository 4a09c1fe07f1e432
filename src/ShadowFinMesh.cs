/*
 * Builds and animates a five-vertex mesh that acts as a shadow fin cast away from the object
 * tagged "Light_Falloff". Start finds the light, creates a dynamic mesh, and fills its vertices,
 * triangles, UVs, normals and vertex colours once. Each Update measures the parent's distance to
 * the light against the light's x scale. Past half that scale the renderer is hidden. Otherwise
 * the vertices and colours are rebuilt, the fin is turned so its local up points at the light,
 * placed on the parent's far side and shortened as the light gets farther away. With no tagged
 * light the component stays inert.
 */
using UnityEngine;

public class ShadowFinMesh : MonoBehaviour {
    Transform               m_light;
    Mesh                    m_mesh;

    MeshFilter              m_meshFilter;
    Transform               m_transform;
    MeshRenderer            m_meshRenderer;

    float                   m_meshSize = 1.0f;
    [SerializeField] public float m_shadowFinWidth = 1.0f;
 
    Vector3                 m_originalScale;

    Transform               m_parentTransform;

    // Use this for initialization
    void Start() {
        GameObject lightObject = GameObject.FindGameObjectWithTag("Light_Falloff");
        
        // Without a light, m_light stays null and Update returns early every frame, so nothing
        // else is ever set up.
        if (lightObject == null) {
            return;
        }

        m_light = lightObject.transform;
        
        m_transform = transform;
        m_parentTransform = m_transform.parent;
        
        m_meshFilter    = GetComponent<MeshFilter>();
        m_meshRenderer  = GetComponent<MeshRenderer>();
         
        // Captured before any Update rescales the transform, so the y scaling in Update always
        // starts from the authored size.
        m_originalScale = m_transform.localScale;

        m_mesh = new Mesh();
        m_meshFilter.mesh = m_mesh;
        m_mesh.MarkDynamic();

        // A child of the parent named "Back" whose renderer is disabled narrows the fin to 70% of
        // its authored width.
        Transform backTrans = m_parentTransform.FindChild ("Back");
        if( backTrans )
        {
            Renderer backRenderer = backTrans.GetComponent<Renderer>();
            if( backRenderer != null && backRenderer.enabled == false )
                m_originalScale.x *= 0.7f;
        }

        // Vertices are set before the triangles, since SetTriangles checks its indices against the
        // current vertex count.
        SetMeshVertices();
        SetMeshAttributes();
        SetVertexColors();
    }

    void SetMeshAttributes() {
        // Four triangles fan around vertex 4, the apex near the top centre; vertices 0 and 1 are
        // the top corners and 2 and 3 the bottom ones.
        int[] tris = {
            0, 1, 4,
            0, 4, 2,
            2, 4, 3,
            4, 1, 3
        };
        m_mesh.SetTriangles(tris, 0);

        Vector2[] uv = new Vector2[5];
        uv[0] = new Vector2(1, 1);
        uv[1] = new Vector2(0, 1);
        uv[2] = new Vector2(1, 0);
        uv[3] = new Vector2(0, 0);
        uv[4] = new Vector2(0.5f, 1.0f - 0.01f);
        m_mesh.uv = uv;

        Vector3[] normals = new Vector3[5];
        normals[0] = Vector3.back;
        normals[1] = Vector3.back;
        normals[2] = Vector3.back;
        normals[3] = Vector3.back;
        normals[4] = Vector3.back;
        m_mesh.normals = normals;
    }

    // Returns light local position, scaled to match mesh scale
    Vector3 GetLightLocalPosition() {
        Vector3 scale = m_transform.localScale;
        // The light's local position is multiplied by the local scale on x and y so it can be
        // compared with the scaled corner positions; z is left unscaled.
        Vector3 light = m_transform.InverseTransformPoint(m_light.position);
        
        light.x *= scale.x;
        light.y *= scale.y;
        
        return light;
    }

    void SetMeshVertices() {
        Vector3 scale = m_transform.localScale;

        Vector3[] vertices = new Vector3[5];
        vertices[0] = new Vector3(-m_meshSize, m_meshSize, 0);
        vertices[1] = new Vector3( m_meshSize, m_meshSize, 0);

        Vector3 topLeft     = new Vector3(vertices[0].x * scale.x, vertices[0].y * scale.y);
        Vector3 bottomLeft  = new Vector3(vertices[0].x * scale.x, -vertices[0].y * scale.y);
        // Equals 2 × m_meshSize × |scale.y|, so m_meshSize 1 and scale.y 0.5 give a height of 1.
        float topToBottomDistance = (bottomLeft - topLeft).magnitude;

        Vector3 light = GetLightLocalPosition();
        float lightRelativeY = light.y - topLeft.y;
        // Horizontal spread per unit of height between the light and the top-left corner. For
        // example, topLeft.x of −0.5 with the light 2 above the top gives a slope of 0.25.
        float slope = -topLeft.x / lightRelativeY;

        // The bottom corners spread by slope × (gap + height), scaled by m_shadowFinWidth, so the
        // fin widens the way a cast shadow does. With slope 0.25, gap 2, height 1 and both sizes
        // 1, this gives x = −0.75 here and +0.75 below.
        vertices[2] = new Vector3(m_shadowFinWidth * -m_meshSize * slope * (lightRelativeY + topToBottomDistance), -m_meshSize, 0);
        vertices[3] = new Vector3(m_shadowFinWidth *  m_meshSize * slope * (lightRelativeY + topToBottomDistance), -m_meshSize, 0);
        vertices[4] = new Vector3(0, m_meshSize * 0.95f, 0);

        
        m_mesh.vertices = vertices;
        // The bounds follow the moving vertices, so culling uses the current shape.
        m_mesh.RecalculateBounds();
    }

    
    void SetVertexColors() {
        Vector3 scale = m_transform.localScale;
        Vector3 light = GetLightLocalPosition();
        
        Vector3 topLeft     = new Vector3(m_meshSize * scale.x,  m_meshSize * scale.y);
        Vector3 bottomLeft  = new Vector3(m_meshSize * scale.x, -m_meshSize * scale.y);
        
        // Brightness falls linearly from 1 at the light to 0 at half the light's x scale and is
        // then clamped. A light scale of 4 and a distance of 1 give 1 − 0.25 × 2 = 0.5.
        float topVertexBrightness = 1 - (((topLeft) - light).magnitude / m_light.localScale.x) * 2.0f;
        float bottomVertexBrightness = 1 - (((bottomLeft) - light).magnitude / m_light.localScale.x) * 2.0f;
        
        topVertexBrightness     = Mathf.Clamp01(topVertexBrightness);
        bottomVertexBrightness  = Mathf.Clamp01(bottomVertexBrightness);
        
        Color top = Color.white * topVertexBrightness;
        Color bottom = Color.white * bottomVertexBrightness;
        
        Color[] colors = new Color[5];
        colors[0] = top;
        colors[1] = top;
        colors[2] = bottom;
        colors[3] = bottom;
        // The apex takes the top colour, so the gradient runs only from the top edge to the bottom
        // edge.
        colors[4] = top;
        
        m_mesh.colors = colors;
    }

    void Update() {
        if (m_light == null) {
            return;
        }

        Vector3 scale = m_transform.localScale;

        float dist = (m_parentTransform.position - m_light.position).magnitude;
        // This is the same ratio as in SetVertexColors, but measured from the parent. Values above
        // 1 mean the parent is more than half the light's x scale away; a distance of 1 with a
        // scale of 4 gives 0.5.
        float brightness = dist / m_light.localScale.x * 2.0f;
        
        if (brightness > 1.0f) {
            m_meshRenderer.enabled = false;
            return;
        }
        m_meshRenderer.enabled = true;
        
        // Geometry and colours are rebuilt from the transform as it stood last frame, before this
        // frame's rotation, position and scale are applied below.
        SetMeshVertices();
        SetVertexColors();
        
        
        // Rotation
        m_transform.rotation = Quaternion.LookRotation(Vector3.forward, (m_light.position - m_transform.position).normalized);
        // Moving
        m_transform.position = m_transform.parent.position - m_transform.up * scale.y;

        // Scaling
        m_transform.localScale = new Vector3(m_originalScale.x, m_originalScale.y * (1.0f - brightness), 1);
    }
}
