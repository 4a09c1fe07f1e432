/*
 * Gives an item colour and symbol glow overlays and sweeps them on request. Start fits each
 * ItemReflection child with a mesh and a copied material, picked from PuzzleData by the item's
 * colour or symbol index, and leaves it hidden. Show turns on only the overlays whose kind of link
 * the item has, and ItemReflection plays the sweep.
 */
using UnityEngine;

/** Randomly render item glow effect (color/symbol).
 * 该组件在一些Item上随机呈现发光效果（颜色、符号）
 * 也就是我们看到的Refelction_all
 */
[RequireComponent(typeof(LinkableItem))]
public class ItemGlowEffect : MonoBehaviour
{
	[SerializeField] private ItemReflection m_colorGlow;
	[SerializeField] private ItemReflection m_symbolGlow;

	private LinkableItem m_item;

	void Awake()
	{
		m_item = GetComponent<LinkableItem>();
	}

	/** Initialize sprite renderer in each child item.
	 * asign some param for Mesh Filter and Mesh Renderer
	 */
	void Start()
	{
		if(m_colorGlow && m_item.HasColor)
		{
			MeshRenderer colorRenderer = m_colorGlow.GetComponent<MeshRenderer>();
			MeshFilter colorFilter = m_colorGlow.GetComponent<MeshFilter>();

			colorFilter.mesh = PuzzleData.Instance.m_reflectionColorMeshes[m_item.ColorIndex];
			// This is a copy rather than the shared asset, so the UV offsets ItemReflection writes
			// to sharedMaterial move this item's glow only.
			colorRenderer.sharedMaterial = Instantiate(PuzzleData.Instance.m_reflectionColorMaterials[m_item.ColorIndex]) as Material;
			colorRenderer.enabled = false;
		}

		if(m_symbolGlow && m_item.HasSymbol)
		{
			MeshRenderer symbolRenderer = m_symbolGlow.GetComponent<MeshRenderer>();
			MeshFilter symbolFilter = m_symbolGlow.GetComponent<MeshFilter>();

			symbolFilter.mesh = PuzzleData.Instance.m_reflectionSymbolMeshes[m_item.SymbolIndex];
			symbolRenderer.sharedMaterial = Instantiate(PuzzleData.Instance.m_reflectionSymbolMaterials[m_item.SymbolIndex]) as Material;
			symbolRenderer.enabled = false;
		}
	}

	public void Show(float delay)
	{
		if( m_colorGlow && m_item.HasColorLinks())
		{
			MeshRenderer renderer = m_colorGlow.GetComponent<MeshRenderer>();
			renderer.enabled = true;
			// The completion callback switches the renderer back off, so the overlay is visible
			// only during the 0.5 second sweep after the delay.
			m_colorGlow.Show(0.5f, delay, () => { renderer.enabled = false; });
		}

		if( m_symbolGlow && m_item.HasSymbolLinks())
		{
			MeshRenderer renderer = m_symbolGlow.GetComponent<MeshRenderer>();
			renderer.enabled = true;
			m_symbolGlow.Show(0.5f, delay, () => { renderer.enabled = false; });
		}
	}
}
