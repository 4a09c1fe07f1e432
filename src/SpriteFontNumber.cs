/*
 * Lays a string out as sprite glyphs across a fixed pool of SpriteRenderers, centred on the
 * object, and fades or restores their alpha.
 */
using UnityEngine;

public class SpriteFontNumber : MonoBehaviour
{
	[SerializeField] private SimpleSpriteFont m_font;
	[SerializeField] private SpriteRenderer[] m_numbers;
	public Color m_color = Color.white;

	[SerializeField] private string m_text = string.Empty;

	public void SetText(string newText)
	{		
		// Bounds are in world units, so widths are divided by the lossy x scale to get local-space
		// offsets.
		float parentScaleX = transform.lossyScale.x;
		
		m_text = newText;
		string realText = newText;
		float totalWidth = 0f;
		for (int i = 0; i < m_numbers.Length; ++i)
		{
			if (i < realText.Length)
			{
				// Slot 0 takes the last character, so slots run right to left; with "123" and four
				// slots, slots 0 to 2 show 3, 2 and 1 and slot 3 is hidden.
				m_numbers[i].sprite = m_font.GetSprite(realText[realText.Length - i - 1]);
				m_numbers[i].color = m_color;
				totalWidth += m_numbers[i].bounds.size.x/parentScaleX;
			}
			m_numbers[i].gameObject.SetActive(i < realText.Length);
		}
		// Starting at half the total width centres the text; two glyphs of width 1 give offset 1,
		// placing slot 0 at 0.5 and slot 1 at -0.5.
		float offset = totalWidth * 0.5f;
		
		for (int i = 0; i < m_numbers.Length; ++i)
		{
			if (m_numbers[i].gameObject.activeSelf)
			{
				Vector3 p = m_numbers[i].transform.localPosition;
				p.x = offset - m_numbers[i].bounds.size.x * 0.5f/parentScaleX;
				m_numbers[i].transform.localPosition = p;
				
				offset -= m_numbers[i].bounds.size.x/parentScaleX;
			}
		}
	}
	
	/// <summary>
	/// Reapplies the layout in the editor whenever serialized fields change.
	/// </summary>
	private void OnValidate()
	{
		SetText(m_text);
	}

	public void Alpha(float to,float time,System.Action onComplete,LeanTweenType easeType = LeanTweenType.easeInExpo,float delay = 0f){
		LTDescr last = null;
		for (int i = 0; i < m_numbers.Length; ++i)
		{
			if (m_numbers[i].gameObject.activeSelf)
			{
				last = LeanTween.alpha(m_numbers[i].gameObject,to,time).setEase(easeType);				
				if(delay > 0f){
					last.setDelay(delay);
				}
			}
		}
		// The callback goes only on the last active glyph's tween, and is never attached when no
		// glyph is active.
		if(last != null && onComplete != null){
			last.setOnComplete(onComplete);
		}
	}

	public void ResetAlpha(){
		m_numbers.ForEach (x => {
			Color newCol = x.color;
			newCol.a = 1f;
			x.color = newCol;
		});
	}
}
