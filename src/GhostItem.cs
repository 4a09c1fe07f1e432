/*
 * Keeps a color index and a symbol index for a preview item and shows them through two sprite
 * renderers. An index of -1 means none, and the matching renderer is hidden.
 */
using UnityEngine;

public class GhostItem : MonoBehaviour {
	[SerializeField]
	private SpriteRenderer m_back;

	[SerializeField]
	private SpriteRenderer m_symbol;

	[SerializeField]
	[HideInInspector]
	private int m_colorIndex;

	[SerializeField]
	[HideInInspector]
	private int m_symbolIndex;

	public int ColorIndex {
		get {
			return m_colorIndex;
		}
	}

	public int SymbolIndex {
		get {
			return m_symbolIndex; 
		}
	}

	private void Awake() {
		// Values below -1 ask for random picks, so every new ghost starts with a random color and
		// symbol.
		SetColorAndSymbol(-2, -2);
	}

	public void HideAnimation(float animTime) {
		LeanTween.alpha(m_back.gameObject, 0f, animTime);
		LeanTween.alpha(m_symbol.gameObject, 0f, animTime);
	}

	public void SetColorAndSymbolDataOnly(int colorIndex, int symbolIndex) {
		this.m_colorIndex = colorIndex;
		this.m_symbolIndex = symbolIndex;
	}

	public void SetColorAndSymbol(int colorIndex, int symbolIndex) {
		// Any index below -1 is replaced by a random pick from LevelManager. An index of -1 passes
		// through unchanged.
		colorIndex = colorIndex < -1 ? LevelManager.Instance.GetRandomColor() : colorIndex;
		symbolIndex = symbolIndex < -1 ? LevelManager.Instance.GetRandomSymbol() : symbolIndex;

		if(LevelManager.Instance.ItemColorEnabled) {
			m_colorIndex = colorIndex;
			if(m_colorIndex >= 0) {
				m_back.sprite = PuzzleData.Instance.sphereBackground[m_colorIndex];
			}
		}
		else {
			m_colorIndex = -1;
		}
		
		m_back.enabled = m_colorIndex >= 0;
		
		if(LevelManager.Instance.ItemSymbolEnabled) {
			m_symbolIndex = symbolIndex;

			if(m_symbolIndex >= 0) {
				// When colors are disabled, the symbol sprite comes from freeSymbols instead of
				// symbols.
				m_symbol.sprite = (LevelManager.Instance.ItemColorEnabled ? PuzzleData.Instance.symbols : PuzzleData.Instance.freeSymbols)[m_symbolIndex];
			}
		}
		else {
			m_symbolIndex = -1;
		}
		
		m_symbol.enabled = m_symbolIndex >= 0;
	}
}
