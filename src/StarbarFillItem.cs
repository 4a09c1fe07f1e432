/*
 * Animates one star-bar item. Awake rolls random spin, spin speed, bob height and bob period for
 * this instance. Start launches an endless ping-pong bob on local Y, and Update spins the item
 * every frame. StarbarFill calls RandomizePosition to jitter where the item sits.
 */
using UnityEngine;
using System;

public class StarbarFillItem : MonoBehaviour
{
	private Vector3 m_originalLocalPosition;
	private Quaternion m_originalLocalRotation;
	private Vector3 m_originalLocalScale;

	private Vector3 m_itemRotation = new Vector3(2.0f, 2.0f, 2.0f);
	private Vector3 m_genLocalPosition;
	private float m_timeMultiplier = 1.0f;

	private float m_floatingAdd = 0.05f;
	private float m_floatingTime = 2.0f;

	private void Awake()
	{
		m_originalLocalPosition = transform.localPosition;
		m_originalLocalRotation = transform.localRotation;
		m_originalLocalScale = transform.localScale;

		// Per-axis spin in degrees per second before the multiplier, for example x of 2 with
		// multiplier 10 turns 20 degrees per second.
		m_itemRotation = new Vector3(UnityEngine.Random.Range(-4.0f, 4.0f), UnityEngine.Random.Range(-4.0f, 4.0f), UnityEngine.Random.Range(-4.0f, 4.0f));
		m_timeMultiplier = UnityEngine.Random.Range(1.0f, 25.0f);

		m_floatingAdd = UnityEngine.Random.Range(0.0f, 0.05f);
		m_floatingTime = UnityEngine.Random.Range(3.0f, 6.0f);
	}

	private void Start()
	{
		// Repeat -1 loops forever, easing up by m_floatingAdd and back over m_floatingTime each
		// way; the base height is read once here.
		LeanTween.moveLocalY(gameObject, transform.localPosition.y + m_floatingAdd, m_floatingTime).setRepeat(-1).setLoopPingPong().setEase(LeanTweenType.easeInOutQuad);
	}

	private void Update()
	{
		transform.Rotate((Time.deltaTime * m_itemRotation) * m_timeMultiplier, Space.Self);
	}

	private void ResetTransforms()
	{
		transform.localPosition = m_originalLocalPosition;
		transform.localRotation = m_originalLocalRotation;
		transform.localScale = m_originalLocalScale;
	}

	/// <summary>
	/// The current transform becomes the new original, so each x jitter of ±0.1 builds on the
	/// previous result, while y is replaced outright by a value in ±0.18.
	/// </summary>
	public void RandomizePosition()
	{
		StoreOriginalTransforms();

		transform.localPosition = m_originalLocalPosition;

		m_genLocalPosition = transform.localPosition;

		m_genLocalPosition.x += UnityEngine.Random.Range(-0.1f, 0.1f);
		m_genLocalPosition.y = UnityEngine.Random.Range(-0.18f, 0.18f);

		transform.localPosition = m_genLocalPosition;
	}

	private void StoreOriginalTransforms()
	{
		m_originalLocalPosition = transform.localPosition;
		m_originalLocalRotation = transform.localRotation;
		m_originalLocalScale = transform.localScale;
	}
}
