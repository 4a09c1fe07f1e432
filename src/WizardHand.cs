/*
 * Holds a tutorial hand object and its animation settings; ResetHandWizard returns the hand to the
 * start position, to the rotation captured in Awake, and to unit scale.
 */
using UnityEngine;

public class WizardHand : MonoBehaviour 
{
	[SerializeField] private GameObject m_hand;
	[SerializeField] private Transform m_positionFrom;
	[SerializeField] private Transform m_positionTo;
	[SerializeField] private float m_scaleAtEnd = 0.5f;
	[SerializeField] private Vector3 m_rotationAtEnd;
	[SerializeField] private float m_animationTime = 0.5f;
	[SerializeField] private LeanTweenType m_easing;

	private Vector3 m_originalLocalEulerAngles;

	private void Awake()
	{
		// The rotation is captured before any animation changes it, so a reset can restore it.
		m_originalLocalEulerAngles = m_hand.transform.localEulerAngles;
	}

	private void ResetHandWizard()
	{
		m_hand.transform.position = m_positionFrom.position;
		m_hand.transform.localEulerAngles = m_originalLocalEulerAngles;
		m_hand.transform.localScale = Vector3.one;
	}
}
