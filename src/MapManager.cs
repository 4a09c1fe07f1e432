/*
 * Owns the world map's path and level markers, and plays back the events queued for the map. Awake
 * samples a Catmull-Rom curve through the spline nodes and collects one entry per child of the
 * items root, in hierarchy order, so list indices are the level indices that map events carry.
 * Half a second after Start, HandleEvents either shows idle-map dialogs or blocks input while it
 * animates a completed level and a newly activated one, then clears the events. Escape opens a
 * quit confirmation only while input is allowed and no popup is open.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class MapManager : SingletonMonoBehaviour<MapManager, SingletonPolicyBase> {
	#region Inspector variables
	[SerializeField] private MapSpline m_mapSpline;
	#endregion
	#region Public variables
	public VisualThemes VisualThemes;
	public VisualThemesMap VisualThemesMap;
	#endregion
	#region Main
	private Vector3[] m_spline;
	private float m_pathLength;
	
	private List<SelectableLevel> m_levels;
	/// <summary>
	/// Kept in step with PopupManager's invisible overlay only through the property setter; the
	/// initial true value shows or hides nothing.
	/// </summary>
	private bool m_isInputAllowed = true;
	
	public Vector3[] Path {
		get {
			return m_spline;
		}
	}

	public List<SelectableLevel> SelectableLevels {
		get {
			return m_levels;
		}
	}

	public bool IsInputAllowed {
		get {
			return m_isInputAllowed;
		}

		set {
			m_isInputAllowed = value;
			
			if(m_isInputAllowed) {
				SingletonMonoBehaviour<PopupManager>.Instance.HideInvisibleOverlay();
			} else {
				SingletonMonoBehaviour<PopupManager>.Instance.ShowInvisibleOverlay();
			}
		}
	}
	
	protected override void Awake() {
		base.Awake();

		// Requests SplineSlices × 20 samples; the curve is built once here and then exposed
		// through Path.
		m_spline 	= Interpolate.NewCatmullRom(m_mapSpline.Nodes, m_mapSpline.SplineSlices * 20, false).ToArray();
		m_levels 	= new List<SelectableLevel>();
		
		foreach(Transform levelTransform in m_mapSpline.ItemsRoot) {
			m_levels.Add(levelTransform.GetComponent<SelectableLevel>());
		}
	}
	
	private void Start() {
		// HandleEvents starts 0.5 s after Start, through a LeanTween delayed call.
		LeanTween.delayedCall(0.5f, () => {
			StartCoroutine(HandleEvents());
		});
	}

	private void Update() {
		if(m_isInputAllowed && Input.GetKeyUp (KeyCode.Escape) && !SingletonMonoBehaviour<PopupManager>.Instance.IsAnyPopupOpen()) {
			SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupAreYouSure>().Open();
		}
	}
	#endregion
	#region Events
	private IEnumerator HandleEvents() {
		MapEventLevelCompleted 	levelCompletedEvent 	= null;
		MapEventLevelActivated 	levelActivatedEvent 	= null;	
		
		if(SingletonMonoBehaviour<GameManager>.Instance.MapEvents.Count == 0) {
			// ShowAd is called for its result as well as for whatever it displays. When it returns
			// true, no other dialog is opened here.
			if(SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMainMenuPromo>().ShowAd())
			{
				// The promo popup takes precedence over the other dialogs.
			}
			else if(SingletonMonoBehaviour<GameProgress>.Instance.HasToShowSendLivesDialog()) {
				SingletonMonoBehaviour<GameProgress>.Instance.RegisterSendLivesDialogOpened();
				
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.SendHearts, "map");
				SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().Open();
			}


			// Runs whether or not a dialog was shown above.
			EventManager.SendSimpleEvent(Events.StarTrackUpdateStarCounter);
			SingletonMonoBehaviour<StarTrackManager>.Instance.FetchRankLeaderboardData();
		} else {
			IsInputAllowed = false;
			
			// If several events of the same type are queued, the scan keeps the last one of each
			// type.
			foreach(MapEvent mapEvent in SingletonMonoBehaviour<GameManager>.Instance.MapEvents) {
				if(mapEvent is MapEventLevelActivated) {
					levelActivatedEvent = (MapEventLevelActivated) mapEvent;
				}
				
				if(mapEvent is MapEventLevelCompleted) {
					levelCompletedEvent = (MapEventLevelCompleted) mapEvent;
				}
			}

			// Each step is awaited in turn: the star track opens, the player is highlighted, the
			// level's stars light up, the gain is added, the highlight is removed, and then the
			// rank reward popup is shown. The gain is CurrentStars minus m_previousStars, so going
			// from 1 to 3 stars adds 2.
			if(levelCompletedEvent != null) {
				yield return new WaitForSeconds(0.5f);

				yield return StartCoroutine(SingletonMonoBehaviour<StarTrackManager>.Instance.OpenIfClosed());
				yield return StartCoroutine(SingletonMonoBehaviour<StarTrackManager>.Instance.HighlightPlayerElement());

				yield return StartCoroutine(m_levels[levelCompletedEvent.m_levelIndex].LightUpStars(levelCompletedEvent));

				yield return StartCoroutine(SingletonMonoBehaviour<StarTrackManager>.Instance.AddStarsAndAnimate(levelCompletedEvent.CurrentStars - levelCompletedEvent.m_previousStars));
				yield return StartCoroutine(SingletonMonoBehaviour<StarTrackManager>.Instance.UnHighlightPlayerElement());
				yield return StartCoroutine(SingletonMonoBehaviour<StarTrackManager>.Instance.ShowRankRewardPopup(SingletonMonoBehaviour<SocialFriends>.Instance.IsInternetConnection));
				
				yield return new WaitForSeconds(0.5f);
			}
			
			// Runs after the completed-level sequence, so the star animations finish before the
			// avatar moves on.
			if(levelActivatedEvent != null) {
				int levelIndex = levelActivatedEvent.m_levelIndex;
				SingletonMonoBehaviour<MapScroller>.Instance.ScrollToLevel(levelIndex);
				
				SingletonMonoBehaviour<AvatarManager>.Instance.AvatarPlayer.MoveToLevel(levelIndex);
				m_levels[levelIndex].Activate();
				yield return new WaitForSeconds(1.5f);
				
				// At most one dialog follows; the order of these checks sets their priority.
				if(SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMainMenuPromo>().ShowAd())
				{
					// The promo popup takes precedence over the other dialogs.
				}
				else if(SingletonMonoBehaviour<GameProgress>.Instance.HasToShowFacebookPromoDialog(levelIndex)) {
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupFacebookPromo>().Open();
				} else if(levelIndex == 11 || (levelIndex - 1 >= 0 && SingletonMonoBehaviour<GameManager>.Instance.m_levels[levelIndex - 1].IsGate)) {
					int episodeIndex = SingletonMonoBehaviour<GameManager>.Instance.GetEpisodeIndexByLevelIndex(levelIndex);
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupEpisodeUnlocked>().UpdateModel(episodeIndex);
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupEpisodeUnlocked>().Open();
				} else if(SingletonMonoBehaviour<GiftCodeHandler>.Instance.HasToShowGiftCodeDialog(levelIndex)) {
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupAlbumGiveaway>().Open();
				} 
				else if(SingletonMonoBehaviour<GameProgress>.Instance.HasToShowAppRater()) {
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupAppRator>().Open();
				}
				else if(SingletonMonoBehaviour<GameProgress>.Instance.HasToShowSendLivesDialog()) {
					SingletonMonoBehaviour<GameProgress>.Instance.RegisterSendLivesDialogOpened();
					
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().UpdateModel(PopupMessages.MessagesMode.SendHearts, "map");
					SingletonMonoBehaviour<PopupManager>.Instance.GetPopup<PopupMessages>().Open();
				} else if(levelIndex < SingletonMonoBehaviour<GameManager>.Instance.LevelsCount) {
					PopupManager.ShowPopupsForStartingLevel(levelIndex);
				}
			}
			
			// Input is restored and the events are cleared only after every awaited step, so the
			// same events are not replayed on the next pass.
			IsInputAllowed = true;
			
			SingletonMonoBehaviour<GameManager>.Instance.IsHeroChallengeJustCompleted = false;
			SingletonMonoBehaviour<GameManager>.Instance.ClearMapEvents();
		}
	}
	#endregion
}
