/*
 * Drives a fill bar through shader properties set in a per-renderer MaterialPropertyBlock, so the
 * shared material is never changed. The value and color are cached, so either can be updated while
 * the other is kept.
 */
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class HorizontalBarController : MonoBehaviour
{
    MaterialPropertyBlock m_matProps;
    int m_valueTagId;
    int m_colorTagId;
    int m_paddingTagId;

    [SerializeField] Color m_color = Color.white;
    Color m_lastColor = Color.white;
    public float m_lastValue = 0.5f;

    /// <summary>
    /// Lazy setup, so the gizmo and setter paths work in edit mode and before any other
    /// initialization.
    /// </summary>
    void InitMaterialBlock()
    {
        if (m_matProps == null)
        {
            m_matProps = new MaterialPropertyBlock();
            m_valueTagId = Shader.PropertyToID("_Value");
            m_colorTagId = Shader.PropertyToID("_Color");
            m_paddingTagId = Shader.PropertyToID("_Padding");
        }
    }

    public void SetValue(float newValue)
    {
        SetValueAndColor(newValue, m_lastColor);
    }

    public void SetColor(Color newColor)
    {
        SetValueAndColor(m_lastValue, newColor);
    }

    public Bounds GetFillBounds()
    {
        InitMaterialBlock();

        MeshRenderer meshRenderer = GetComponent<MeshRenderer>();

        // Padding comes from the shared material, not from the property block.
        float padding = meshRenderer.sharedMaterial.GetFloat(m_paddingTagId);

        Bounds localBounds = meshRenderer.bounds;
        // Expanding by a negative x amount shrinks the width by twice the scaled padding. For
        // example, padding 0.1 at scale 2 removes 0.2 from each side.
        localBounds.Expand(Vector3.left * 2 * padding * transform.lossyScale.x);

        return localBounds;
    }

    public void SetValueAndColor(float newValue, Color newColor)
    {
        InitMaterialBlock();

        m_lastValue = newValue;
        m_lastColor = newColor;

        // Clearing first leaves only the value and color in the block.
        m_matProps.Clear();

        m_matProps.AddFloat(m_valueTagId, Mathf.Clamp(newValue, 0.0f, 1.0f));
        m_matProps.AddVector(m_colorTagId, newColor);

        GetComponent<MeshRenderer>().SetPropertyBlock(m_matProps);
    }

    void OnWillRenderObject()
    {
        // Applies inspector color edits the next time the bar renders.
        if (m_lastColor != m_color)
        {
            SetColor(m_color);
        }
    }

    void OnDrawGizmos()
    {
        // In edit mode no render callback drives the color sync, so it is run here.
        if (!Application.isPlaying)
        {
            OnWillRenderObject();
        }

        Bounds fillBounds = GetFillBounds();
        Gizmos.DrawWireCube(fillBounds.center, fillBounds.size);
    }
}
