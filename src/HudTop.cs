/*
 * Slides the HUD's stars, lives and coins counters in and out, keeps the life refill button and
 * next-life timer current, and opens the shop popups from its buttons. Start records each
 * counter's resting (closed) anchored position, subscribes to scene-load events and runs the first
 * scene check. On the map all counters slide open; elsewhere they snap shut. On the level scene,
 * popups flagged as controlling counters open the counters, and the counters close again when the
 * last such popup is removed. Two coroutines poll the inventory once a second and refresh the
 * timer text four times a second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class HudTop : MonoBehaviour {
	#region Inspector variables
	[SerializeField] private Button m_openShopButton;
	
	[SerializeField] private RectTransform m_starsCounter;
	[SerializeField] private RectTransform m_starsCounterText;
	[SerializeField] private RectTransform m_starTrack;
	
	[SerializeField] private RectTransform m_lifesCounter;
	[SerializeField] private RectTransform m_coinsCounter;
	
	[SerializeField] private Button m_addCoinsButton;
	[SerializeField] private Button m_addHeartsButton;

	[SerializeField] private Text m_textLifeTimer;
	[SerializeField] private float m_openAndCloseDuration = 0.25f;
	
	[SerializeField] private GameObject m_vignetteEffect;
	[SerializeField] private Animator m_heartIcon;
	[SerializeField] private Animator m_heartGlim;
	[SerializeField] private Animator m_heartCounterBackgroundShine;
	[SerializeField] private Animator m_lifeIcon;
	[SerializeField] private Animator m_lifeGlim;
	[SerializeField] private Animator m_lifeCounterBackgroundShine;
	[SerializeField] private Animator m_coinIcon;
	[SerializeField] private Animator m_coinGlim;
	[SerializeField] private Animator m_coinCounterBackgroundShine;
	#endregion
	
	#region Main
	/// <summary>
	/// Captured in Start before any tween runs, and open positions are derived from them, so each
	/// counter must sit at its closed spot when the scene starts.
	/// </summary>
	private Vector2 m_starsCounterClosePosition;
	private Vector2 m_lifesCounterClosePosition;
	private Vector2 m_coinsCounterClosePosition;
	
	/// <summary>
	/// Counter-controlling popups currently open on the level scene. Each open adds an entry and
	/// each close removes one, so the counters close only once the list is empty.
	/// </summary>
	private List<PopupBase> m_popups = new List<PopupBase>();
	
	public bool IsOnMap {
		get {
			return Application.loadedLevelName.Equals(SingletonMonoBehaviour<GameManager>.Instance.MAP_SCENE_NAME);
		}
	}
	
	public bool IsOnLevel {
		get {
			return Application.loadedLevelName.Equals(SingletonMonoBehaviour<GameManager>.Instance.LEVEL_SCENE_NAME);
		}
	}
	
	public void Close() {
		CloseAll();
	}
	
	public void HandleOpenPopup(PopupBase popup) {
		if(IsOnLevel && popup.IsControllingCounters) {
			m_popups.Add(popup);
			
			OpenAll();
		}
	}
	
	public void HandleClosePopup(PopupBase popup) {
		if(IsOnLevel && popup.IsControllingCounters) {
			m_popups.Remove(popup);
			
			if(m_popups.Count == 0) {
				CloseAll();
			}
		}
	}
	
	/// <summary>
	/// Runs once from Start and again on each GameManagerSceneLoaded event. Off the map the close
	/// is forced, so the counters disappear at once instead of animating out.
	/// </summary>
	private void OnSceneLoaded() {
		if(IsOnMap) {
			OpenAll();
		} else {
			CloseAll(force: true);
		}
		
		m_vignetteEffect.SetActive(IsOnMap);
	}
	
	private void OpenAll() {
		OpenStarsCounter();
		OpenLifesCounter();
		OpenCoinsCounter();
	}
	
	private void CloseAll(bool force = false) {
		CloseStarsCounter(force);
		CloseLifesCounter(force);
		CloseCoinsCounter(force);
	}
	
	private void Start () {
		EventManager.Connect(Events.GameManagerSceneLoaded, OnSceneLoaded);
		
		// Must run before OnSceneLoaded below, because the opening tweens move toward positions
		// derived from these.
		m_starsCounterClosePosition = m_starsCounter.anchoredPosition;
		m_lifesCounterClosePosition = m_lifesCounter.anchoredPosition;
		m_coinsCounterClosePosition = m_coinsCounter.anchoredPosition;
		
		OnSceneLoaded();

		StartCoroutine(RefreshLifeRefillButton());
		StartCoroutine(RefreshLifeTimer());
	}
	
	private IEnumerator RefreshLifeRefillButton() {

		while(true) {
			// Enabled only while lives are below the configured maximum. This wait follows scaled
			// time, unlike the timer coroutine below.
			m_addHeartsButton.interactable = SingletonMonoBehaviour<Inventory>.Instance.LivesCount < SingletonMonoBehaviour<GameConfig>.Instance.MaxLivesCount;
			yield return new WaitForSeconds(1f);
		}
	}

	private IEnumerator RefreshLifeTimer() {
		while(true) {
			m_textLifeTimer.text = TimeTillNextHeart();
			// Waiting on realtimeSinceStartup keeps the countdown updating even when
			// Time.timeScale is zero.
			yield return StartCoroutine(WaitForRealSeconds(0.25f));
		}
	}
	
	private IEnumerator WaitForRealSeconds(float time) {
		float start = Time.realtimeSinceStartup;
		while (Time.realtimeSinceStartup < start + time)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Rounds the inventory's seconds to the next life. A negative value yields the localized full
	/// text, or the literal when no Localizer exists. Otherwise only the minutes and seconds
	/// components are printed: 125 s gives 02:05, and 3700 s (1 h 1 min 40 s) gives 01:40. Returns
	/// an empty string when no Inventory instance exists.
	/// </summary>
	public static string TimeTillNextHeart() {
		if(SingletonMonoBehaviour<Inventory>.Instance != null) {
			int seconds = Mathf.RoundToInt(SingletonMonoBehaviour<Inventory>.Instance.GetSecondsToNextLife());
			
			if (seconds < 0) {
				if(SingletonMonoBehaviour<Localizer>.Instance != null) {
					return SingletonMonoBehaviour<Localizer>.Instance.Resolve("TID_FULL").translation;
				}
				else {
					return "Full";
				}	
			} else {
				TimeSpan time = System.TimeSpan.FromSeconds(seconds);
				
				return time.Minutes.ToString("D2") + ":" + time.Seconds.ToString("D2");
			}
		}
		else {
			return string.Empty;
		}
	}
	#endregion
	
	#region Counter toggle
	private void OpenStarsCounter() {
		OpenCounter(m_starsCounter, m_starsCounterClosePosition);
		// The star track is shown only on the map, even when the counters open over a level popup.
		m_starTrack.gameObject.SetActive(IsOnMap);
	}
	
	private void CloseStarsCounter(bool force) {
		CloseCounter(m_starsCounter, m_starsCounterClosePosition, force);
		m_starTrack.gameObject.SetActive(false);
	}
	
	private void OpenLifesCounter() {
		OpenCounter(m_lifesCounter, m_lifesCounterClosePosition);
	}
	
	private void CloseLifesCounter(bool force) {
		CloseCounter(m_lifesCounter, m_lifesCounterClosePosition, force);
	}
	
	private void OpenCoinsCounter() {
		OpenCounter(m_coinsCounter, m_coinsCounterClosePosition);
	}
	
	private void CloseCoinsCounter(bool force) {
		CloseCounter(m_coinsCounter, m_coinsCounterClosePosition, force);
	}
	
	private void OpenCounter(RectTransform counter, Vector2 closePosition) {
		counter.gameObject.SetActive(true);
		// Cancelling first stops a pending close tween, so its completion callback cannot
		// deactivate a counter that is opening again.
		LeanTween.cancel(counter.gameObject);

		// The tween starts from the current position, so an interrupted close reverses from where
		// it stopped. It ends one counter height (sizeDelta.y) below the closed position in
		// anchored units, and estimated time makes it ignore the time scale.
		LeanTween.value(counter.gameObject, v => counter.anchoredPosition = v, counter.anchoredPosition, closePosition - new Vector2(0, counter.sizeDelta.y), m_openAndCloseDuration).setEase(LeanTweenType.easeInSine).setUseEstimatedTime(true);
	}
	
	private void CloseCounter(RectTransform counter, Vector2 closePosition, bool force) {
		LeanTween.cancel(counter.gameObject);
		
		// A forced close skips the tween and hides the counter at once. Otherwise the counter is
		// deactivated only when the slide back completes.
		if(force) {
			counter.anchoredPosition = closePosition;
			
			counter.gameObject.SetActive(false);
		} else {
			LeanTween.value(counter.gameObject, v => counter.anchoredPosition = v, counter.anchoredPosition, closePosition, m_openAndCloseDuration).setEase(LeanTweenType.easeInSine).setOnComplete(() => {
				counter.gameObject.SetActive(false);
			}).setUseEstimatedTime(true);
		}
	}
	#endregion
	#region helpers
	public Vector3 GetStarsCounterPosition()
	{		
		// x comes from the counter's text shifted 0.3 world units to the right, while y and z come
		// from the counter itself.
		Vector3 pos = new Vector3(m_starsCounterText.position.x+0.3f, m_starsCounter.position.y, m_starsCounter.position.z);
		return pos;
	}
	
	public Vector3 GetLifesCounterPosition()
	{
		Vector3 pos = new Vector3(m_lifesCounter.position.x, m_lifesCounter.position.y, m_lifesCounter.position.z);
		return pos;
	}
	
	public Vector3 GetCoinsCounterPosition()
	{
		Vector3 pos = new Vector3(m_coinsCounter.position.x, m_coinsCounter.position.y, m_coinsCounter.position.z);
		return pos;
	}
	#endregion

	#region Animations

	public void PlayEffectsHeart()
	{
		m_heartIcon.SetTrigger("HeartCountIncreaseHeart");
		m_heartGlim.SetTrigger("HeartCounterIncreaseGlim");
		m_heartCounterBackgroundShine.Play("MapCounterBackgroundShine");
	}
	
	public void PlayEffectsLife()
	{
		m_lifeIcon.SetTrigger("Play");
		m_lifeGlim.SetTrigger("Play");
		m_lifeCounterBackgroundShine.SetTrigger("MapCounterBackgroundShine");
	}
	
	public void PlayEffectsCoin()
	{
		m_coinIcon.SetTrigger("Play");
		m_coinGlim.SetTrigger("Play");
		m_coinCounterBackgroundShine.SetTrigger("MapCounterBackgroundShine");
	}
	#endregion
	#region Actions
	public void OpenShop() {

		var popup = SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupShop>();

		// The shop is refreshed and opened only when it is not already open, but the click sound
		// plays in either case.
		if (!popup.IsOpened ()) {
			popup.UpdateModel();
			popup.Open();
		}

		Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click", Fabric.EventAction.PlaySound);
	}
	
	public void OpenLifeShop() {

		var popup = SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupOutOfHearts>();
		
		if (!popup.IsOpened())
		{
			// The mode is set before the model is refreshed and the popup opened.
			popup.UpdateMode(PopupOutOfHearts.Mode.RefillHearts);
			popup.UpdateModel(null, null);
			popup.Open();
		}
		
		Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click", Fabric.EventAction.PlaySound);
	}
	#endregion
}
