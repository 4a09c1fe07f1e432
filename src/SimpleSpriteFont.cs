using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bitmap font asset: one sprite per character, all from one atlas, plus the width of a space
/// and the material text meshes use when their renderer has none.
/// </summary>
public class SimpleSpriteFont : ScriptableObject
{
	[Serializable]
	public class Glyph
	{
		public char character;
		public Sprite sprite;
	}

	[SerializeField] private Glyph[] m_glyphs = new Glyph[0];
	[SerializeField] private float m_spaceWidth = 0.3f;
	[SerializeField] private Material m_defaultMaterial;

	private Dictionary<char, Sprite> m_lookup;

	public Material DefaultMaterial
	{
		get
		{
			return m_defaultMaterial;
		}
	}

	/// <summary>
	/// The character's sprite, or null when the font has none.
	/// </summary>
	public Sprite GetSprite(char c)
	{
		if (m_lookup == null)
		{
			m_lookup = new Dictionary<char, Sprite>();
			for (int i = 0; i < m_glyphs.Length; i++)
			{
				m_lookup[m_glyphs[i].character] = m_glyphs[i].sprite;
			}
		}

		Sprite sprite;
		m_lookup.TryGetValue(c, out sprite);
		return sprite;
	}

	public float SpaceWidth()
	{
		return m_spaceWidth;
	}
}
