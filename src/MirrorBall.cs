/*
 * Drops a ball with a bounce and switches on its particles, shine cones and rays, then raises it
 * back and switches them off. ShowBall and HideBall tween the ball between local origin and
 * m_startY over one second. ResetBall runs on each LevelReset, snaps the ball home and turns
 * everything off at once.
 */
using UnityEngine;
using System.Collections.Generic;

/** Mirror Ball or Stuff. 
 * Like a running stick.
 * OWNED BY the Item on which BALL Lies.
 */
public class MirrorBall : MonoBehaviour
{
	[SerializeField]
	protected Animator m_ballAnimation;
	private Vector3 m_startLocalPosition;
	private Vector3 m_targetLocalPosition;

	[SerializeField]
	private GameObject m_particleFx;
	[SerializeField]
	private List<GameObject> m_shineCones = new List<GameObject>();
	[SerializeField]
	private List<GameObject> m_rays = new List<GameObject>();

	/// <summary>
	/// This is the local y the ball drops to, 3.4 below its start.
	/// </summary>
	float m_startY = -3.4f; 

	void Awake()
	{
		m_startLocalPosition = Vector3.zero;
		m_targetLocalPosition = new Vector3(m_startLocalPosition.x, m_startY, m_startLocalPosition.z);

		// Awake leaves the ball in the same state ResetBall does, with every effect off, before
		// any level reset happens.
		LeanTween.cancel(m_ballAnimation.gameObject);
		StopBallAnim();
		HideParticles();
		HideCones();
		HideRays();
	}

	void Start()
	{
		// Paired with the Disconnect in OnDestroy.
		EventManager.Connect(Events.LevelReset, ResetBall);
	}

	void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelReset, ResetBall);
	}

	/** Reset the Ball Animation
	 */
	public void ResetBall()
	{
		m_ballAnimation.transform.localPosition = m_startLocalPosition;
		m_targetLocalPosition = new Vector3(m_startLocalPosition.x, m_startY, m_startLocalPosition.z);
		
		// Cancelling also drops a pending HideBall completion, so the effects are switched off
		// here directly rather than when that tween would have ended.
		LeanTween.cancel(m_ballAnimation.gameObject);
		StopBallAnim();
		HideParticles();
		HideCones();
		HideRays();
	}

	/** Animate Ball.
	 */
	public void ShowBall()
	{
		PlayBallAnim();
		ShowParticles();
		ShowCones();
		ShowRays();
		LeanTween.moveLocalY(m_ballAnimation.gameObject, m_targetLocalPosition.y, 1.0f).setEase(LeanTweenType.easeOutBounce);
	}

	/** Animate Ball.
	 */
	public void HideBall()
	{
		// The effects stay on while the ball rises and are turned off only after it reaches its
		// start height.
		LeanTween.moveLocalY(m_ballAnimation.gameObject, m_startLocalPosition.y, 1.0f).setEase(LeanTweenType.easeOutBounce).setOnComplete(()=> {
			HideParticles();
			HideCones();
			HideRays();
			StopBallAnim();
		});
	}

	private void PlayBallAnim()
	{
		m_ballAnimation.enabled = true;
	}

	private void StopBallAnim()
	{
		m_ballAnimation.enabled = false;
	}

	private void HideParticles()
	{
		m_particleFx.SetActive (false);
	}

	private void ShowParticles()
	{
		m_particleFx.SetActive (true);
	}

	/** Hide the stupid shine cones.
	 * GASP! Turns off animator and mesh renderer.
	 */
	private void HideCones()
	{
		for (int i = 0; i < m_shineCones.Count; i++) {
			// Each cone must carry both a MeshRenderer and an Animation component, since both are
			// fetched without a null check.
			m_shineCones[i].GetComponent<MeshRenderer>().enabled = false;
			m_shineCones[i].GetComponent<Animation>().enabled = false;
			m_shineCones[i].animation.Stop();
		}
	}

	/** Ugh. Stupid cones.
	 * Turn on animator and mesh renderer.
	 */
	private void ShowCones()
	{
		for (int i = 0; i < m_shineCones.Count; i++) {
			m_shineCones[i].GetComponent<MeshRenderer>().enabled = true;
			m_shineCones[i].GetComponent<Animation>().enabled = true;
			m_shineCones[i].animation.Play();
		}
	}

	private void HideRays()
	{
		for (int i = 0; i < m_rays.Count; i++) {
			m_rays[i].SetActive(false);
		}
	}

	private void ShowRays()
	{
		for (int i = 0; i < m_rays.Count; i++) {
			m_rays[i].SetActive(true);
		}
	}
}
