/*
 * Fades a background sprite in when shown and out when hidden, deactivating it once it is
 * invisible. Reset cancels any running fade and snaps the sprite straight to transparent and
 * inactive.
 */
using UnityEngine;

public class LMBackgroundDimOverlay : MonoBehaviour
{
	[SerializeField]
	private float m_showDelay;

	private bool isHiding;

	[SerializeField]
	private LeanTweenType m_tweenType = LeanTweenType.linear;
	[SerializeField]
	private float m_tweenTime = 0.75f;
	[SerializeField]
	private float m_targetAlpha = 1.0f;

	public void Reset()
	{
		LeanTween.cancel(gameObject);
		isHiding = false;
		SpriteRenderer sprite = GetComponent<SpriteRenderer>();
		Color col = sprite.color;
		col.a = 0f;
		sprite.color = col;
		gameObject.SetActive(false);
	}

	public void Show()
	{
		// Calls are ignored while the object is active, even during a fade-out, so a Show made
		// mid-Hide ends with the overlay hidden.
		if (!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
			LeanTween.alpha(gameObject, m_targetAlpha, m_tweenTime).setEase(m_tweenType).setDelay(m_showDelay);
		}
	}

	public void Hide()
	{
		if (!isHiding)
		{
			// Blocks stacked fade-outs; cleared when the fade finishes or on Reset.
			isHiding = true;
			LeanTween.alpha(gameObject, 0.0f, m_tweenTime).setEase(m_tweenType).setOnComplete(()=>
			{
				gameObject.SetActive(false);
				isHiding = false;
			});
		}
	}
}
