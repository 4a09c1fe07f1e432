/*
 * Builds a quad mesh that draws a single line of text from the per-character sprites of a
 * SimpleSpriteFont, both in edit mode and at runtime. Setting Text regenerates the mesh. Color is
 * applied through a MaterialPropertyBlock on "_Color", so the shared material is left untouched.
 * Awake caches components and generates once, and OnValidate regenerates when the serialized text
 * differs from the last built text. Generation first measures the total width to apply alignment,
 * then lays out one quad per visible character from left to right. A request made while the object
 * is inactive is deferred until OnEnable, but only in play mode.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;

[ExecuteInEditMode]
[RequireComponent(typeof(MeshFilter))]
[RequireComponent(typeof(MeshRenderer))]
public class SpriteFontText : MonoBehaviour
{
    public enum TextAlignment
    {
        Left,
        Center,
        Right
    }

    public string Text
    {
        get
        {
            return text;
        }
        set
        {
            text = value;
            Generate();
        }
    }

    public Color Color
    {
        get
        {
            return m_color;
        }
        set
        {
            m_color = value;
            // Before Awake the block is null, so only the field is stored; Awake applies it later.
            if (materialBlock != null)
            {
                // required, keeps being used in inspector mode
                materialBlock.Clear();
                materialBlock.AddColor(tintColorId, value);
                if (meshRenderer != null)
                {
                    meshRenderer.SetPropertyBlock(materialBlock);
                }
            }
        }
    }

    public int SortingOrder
    {
        get
        {
            return m_sortingOrder;
        }
        set
        {
            // Before Awake there is no cached renderer, so the value is dropped and the field
            // keeps its old value.
            if (meshRenderer)
            {
                meshRenderer.sortingOrder = m_sortingOrder = value;
            }
        }
    }

    [SerializeField]
    private SimpleSpriteFont spriteFont;
    [SerializeField]
    private string text;
    [SerializeField]
    private float baselineOffset;
    [SerializeField]
    private float characterSpacing;
    [SerializeField]
    private int m_sortingOrder;

    [SerializeField]
    private Color m_color = Color.white;
    [SerializeField]
    TextAlignment m_alignment;
    MaterialPropertyBlock materialBlock;
    int tintColorId;

    MeshRenderer meshRenderer;
    MeshFilter meshFilter;
    Material materialToDestroy;
    bool isAwaken;
    string generatedForText;

    bool m_generateOnEnable;

    void OnValidate()
    {
        if (isAwaken)
        {
            meshRenderer.sortingOrder = m_sortingOrder;
            // Only a text change triggers a rebuild here; edits to the other serialized fields
            // take effect at the next generation.
            if (!string.IsNullOrEmpty(text) && !text.Equals(generatedForText))
            {
                Generate();
            }
            Color = m_color;
        }
    }

    void OnEnable()
    {
        if (Application.isPlaying && m_generateOnEnable)
        {
            m_generateOnEnable = false;
            Generate();
        }
    }

    void Awake()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        meshFilter = GetComponent<MeshFilter>();
        // Clearing the filter first means the first Generate has no mesh to destroy, so a
        // serialized or copied mesh is not destroyed by it.
        meshFilter.sharedMesh = null;

        materialBlock = new MaterialPropertyBlock();
        tintColorId = Shader.PropertyToID("_Color");
        Color = m_color;

        meshRenderer.SetPropertyBlock(materialBlock);

        isAwaken = true;

        Generate();
    }

    void OnDestroy()
    {
        // Each generated mesh belongs to this instance, so it is destroyed along with the
        // component.
        DestroyImmediate(meshFilter.sharedMesh);
    }

    void Generate()
    {
        // An inactive object only sets a flag here; OnEnable generates later, but only in play
        // mode.
        if (!gameObject.activeInHierarchy) 
        {
            m_generateOnEnable = true;
            return;
        }

        if (!isAwaken) 
        {
            return;
        }

        // The old mesh is destroyed before the font check, so a missing font leaves the filter
        // empty.
        DestroyImmediate(meshFilter.sharedMesh);
        if (spriteFont == null)
        {
            return;
        }

        if (meshRenderer.sharedMaterial == null)
        {
            meshRenderer.sharedMaterial = spriteFont.DefaultMaterial;
        }

        var mesh = new Mesh();
        meshFilter.sharedMesh = mesh;
        mesh.name = "FontMesh";
        // DontSave keeps the generated mesh out of saved scenes.
        mesh.hideFlags = HideFlags.DontSave;

        // The arrays hold four slots per character, including spaces and control characters that
        // get no quad. Unused slots stay at zero, and no index refers to them.
        var vertices = new Vector3[4 * text.Length];

        var indices = new List<int>();
        var uvs = new Vector2[4 * text.Length];
        var currentMeshVertice = 0;

        var material = meshRenderer.sharedMaterial;
        Texture currentTexture = null;

        var origin = new Vector2(0f, 0f);
        var tmpPos = new Vector2(0f, 0f);
        float maxHeight = 0f;
        float fullWidth = 0f;
        // The first pass measures the line width. Spaces add SpaceWidth, other characters add
        // their sprite width plus characterSpacing, and control characters add nothing. Two
        // letters 0.5 wide with a spacing of 0.1 give 1.2.
        foreach (var nextLetter in text)
        {
            if (nextLetter == '\n' || nextLetter == '\r' || nextLetter == '\t')
            {
                continue;
            }
            else if (nextLetter == ' ')
            {
                fullWidth += spriteFont.SpaceWidth();
            }
            else
            {
                Sprite nextSprite = spriteFont.GetSprite(nextLetter);
                fullWidth += nextSprite.bounds.size.x + characterSpacing;
            }
        }

        // Left keeps the origin at the transform. Center shifts it left by half the width (−0.6 in
        // the example above), and Right shifts it by the full width.
        switch (m_alignment)
        {
            case TextAlignment.Center:
                origin.x -= fullWidth / 2f;
                break;
            case TextAlignment.Right:
                origin.x -= fullWidth;
                break;
        }
        tmpPos = origin;

        foreach (var nextLetter in text)
        {
            if (nextLetter == '\n' || nextLetter == '\r' || nextLetter == '\t')
            {
                continue;
            }
            else if (nextLetter == ' ')
            {
                tmpPos.x += spriteFont.SpaceWidth();
            }
            else
            {
                Sprite nextSprite = spriteFont.GetSprite(nextLetter);

                // currentTexture is null only for the first sprite, so the material's main texture
                // comes from the first character and later characters' textures are not applied.
                if (currentTexture == null)
                {
                    material.mainTexture = nextSprite.texture;
                }

                var spriteDetails = nextSprite.bounds;
                var innerUV = DataUtility.GetInnerUV(nextSprite);

                // The quad's bottom is the pen y, lowered by baselineOffset, plus the bottom of
                // the sprite bounds (centre minus half the height), so a sprite whose pivot is off
                // its bottom edge keeps that offset.
                var actualBaseline = tmpPos.y - baselineOffset + spriteDetails.center.y - 0.5f * spriteDetails.size.y;
                var sizeLetter = spriteDetails.size;

                // Corners run bottom-left, top-left, top-right, bottom-right, matching the UVs
                // built from GetInnerUV's x,y minimum and z,w maximum.
                vertices[currentMeshVertice] = new Vector3(tmpPos.x, actualBaseline, 0);
                vertices[currentMeshVertice + 1] = new Vector3(tmpPos.x, actualBaseline + sizeLetter.y, 0);
                vertices[currentMeshVertice + 2] = new Vector3(tmpPos.x + sizeLetter.x, actualBaseline + sizeLetter.y, 0);
                vertices[currentMeshVertice + 3] = new Vector3(tmpPos.x + sizeLetter.x, actualBaseline, 0);

                uvs[currentMeshVertice] = new Vector2(innerUV.x, innerUV.y);
                uvs[currentMeshVertice + 1] = new Vector2(innerUV.x, innerUV.w);
                uvs[currentMeshVertice + 2] = new Vector2(innerUV.z, innerUV.w);
                uvs[currentMeshVertice + 3] = new Vector2(innerUV.z, innerUV.y);

                indices.Add(currentMeshVertice);
                indices.Add(currentMeshVertice + 1);
                indices.Add(currentMeshVertice + 2);
                indices.Add(currentMeshVertice + 3);

                currentMeshVertice += 4;

                // The pen advances by the glyph width plus spacing, the same amount the measuring
                // pass added, so the alignment offset matches the drawn width.
                tmpPos += new Vector2(sizeLetter.x + characterSpacing, 0);

                maxHeight = Mathf.Max(sizeLetter.y, maxHeight);
                currentTexture = nextSprite.texture;
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uvs;
        // Quad topology takes four indices per glyph in the corner order above.
        mesh.SetIndices(indices.ToArray(), MeshTopology.Quads, 0);
        meshFilter.mesh = mesh;
        // The text is recorded so OnValidate can skip rebuilding when the text has not changed.
        generatedForText = text;
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.white;
        // This draws a unit line to the right from the text origin, which is where left-aligned
        // text starts.
        Gizmos.DrawLine(transform.position, transform.position + Vector3.right);
    }
}
