/*
 * Animates a background bubble that rises to a reset level while swaying sideways in a ping-pong
 * loop. When the rise completes, ResetBubble rerolls duration, sway and scale, moves back to the
 * original position and starts both tweens again, chaining itself indefinitely. SetResetLevel must
 * be called before Start, which reads m_resetLevel; BubbleManager does this in its Awake.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{	
	private Vector3 m_originalPosition;
	
	private Vector3 m_originalScale;
	
	private Transform m_resetLevel;
	
	/// <summary>
	/// These defaults are overwritten by random values in Awake and on every reset.
	/// </summary>
	private float m_duration = 5.0f;
	private float m_sideMovementAmount = 0.2f;
	private float m_sideMovementDuration = 1.0f;
	private float m_scale = 1.0f;
	private int m_sideTweenId = -1;
	
	void Awake()
	{
		m_duration = Random.Range(30.0f, 90.0f);
		m_sideMovementAmount = Random.Range(0.0f, 0.5f);
		m_sideMovementDuration = Random.Range(1.0f, 5.0f);
		m_originalScale = transform.localScale;
		m_originalPosition = transform.position;
		m_scale = Random.Range(1.5f, 3.2f);
		transform.localScale = new Vector3(m_scale, m_scale, m_scale);
	}
	
	void Start()
	{
		// A random starting height between here and the reset level staggers bubbles; the first
		// rise still takes the full duration over a shorter distance.
		transform.position = new Vector3(transform.position.x, Random.Range(transform.position.y, m_resetLevel.transform.position.y), transform.position.z);
		LeanTween.moveY(gameObject, m_resetLevel.position.y, m_duration).setEase(LeanTweenType.linear).setOnComplete(ResetBubble);
		
		// The id is kept so ResetBubble can cancel only the sway tween.
		m_sideTweenId = LeanTween.moveX(gameObject, transform.position.x + m_sideMovementAmount, m_sideMovementDuration).setLoopPingPong().setEase(LeanTweenType.easeInOutQuad).id;
	}
	
	void Update()
	{
	}
	
	public void SetResetLevel(Transform resetLevelTransform)
	{
		m_resetLevel = resetLevelTransform;
	}
	
	private void ResetBubble()
	{
		m_duration = Random.Range(30.0f, 90.0f);
		m_sideMovementAmount = Random.Range(0.0f, 0.5f);
		m_sideMovementDuration = Random.Range(1.0f, 5.0f);
		
		transform.localScale = m_originalScale;
		m_scale = Random.Range(1.5f, 3.2f);
		transform.localScale = new Vector3(m_scale, m_scale, m_scale);
		
		// The old sway is cancelled before the jump back, or it would keep pulling x around the
		// previous position.
		LeanTween.cancel(gameObject, m_sideTweenId);
		transform.position = m_originalPosition;
		m_sideTweenId = LeanTween.moveX(gameObject, transform.position.x + m_sideMovementAmount, m_sideMovementDuration).setLoopPingPong().setEase(LeanTweenType.easeInOutQuad).id;
		// Later rises use easeInOutQuad, unlike the linear first rise.
		LeanTween.moveY(gameObject, m_resetLevel.position.y, m_duration).setEase(LeanTweenType.easeInOutQuad).setOnComplete(ResetBubble);
	}
}
