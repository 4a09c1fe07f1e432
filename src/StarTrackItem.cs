using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the star track: the player, a friend, a rank or the closing "coming soon" row, with
/// its star count. StarTrackManager places it by anchored position and waits on its moves.
/// </summary>
public class StarTrackItem : MonoBehaviour
{
	[SerializeField] private CanvasGroup m_canvasGroup;
	[SerializeField] private GameObject m_avatarView;
	[SerializeField] private GameObject m_playerFrame;
	[SerializeField] private GameObject m_rankView;
	[SerializeField] private GameObject m_comingSoonView;
	[SerializeField] private GameObject m_highlight;
	[SerializeField] private AvatarSprite m_avatarSprite;
	[SerializeField] private Text m_starsText;
	/// <summary>Tinted with the colour of the rank the row's stars reach.</summary>
	[SerializeField] private Image m_rankColorImage;
	/// <summary>Plays "MovingPastPlayer" and "DeactivateRank".</summary>
	[SerializeField] private Animator m_animator;
	[SerializeField] private float m_highlightScale = 1.15f;
	[SerializeField] private float m_highlightDuration = 0.3f;
	[SerializeField] private float m_fadeDuration = 0.3f;

	// Set by Fade: while moving, the alpha follows the row's y between these two heights.
	private bool m_fadeByY;
	private float m_fadeFromAlpha;
	private float m_fadeToAlpha;
	private float m_fadeFromY;
	private float m_fadeToY;

	private RectTransform RectTransform
	{
		get { return transform as RectTransform; }
	}

	public void SetData(StarTrackManager.StarTrackElementType type, string accountId, int stars, Color rankColor)
	{
		bool hasAvatar = type == StarTrackManager.StarTrackElementType.PLAYER || type == StarTrackManager.StarTrackElementType.FRIEND;
		m_avatarView.SetActive(hasAvatar);
		m_playerFrame.SetActive(type == StarTrackManager.StarTrackElementType.PLAYER);
		m_rankView.SetActive(type == StarTrackManager.StarTrackElementType.RANK);
		m_comingSoonView.SetActive(type == StarTrackManager.StarTrackElementType.COMING_SOON);
		m_starsText.gameObject.SetActive(type != StarTrackManager.StarTrackElementType.COMING_SOON);
		m_highlight.SetActive(false);

		if (type == StarTrackManager.StarTrackElementType.PLAYER)
		{
			m_avatarSprite.SetPlayersAvatar();
		}
		else if (type == StarTrackManager.StarTrackElementType.FRIEND)
		{
			m_avatarSprite.SetSocialFriend(LeaderboardManager.LeaderboardScore.GetSocialFriendByAccountId(accountId));
		}

		UpdateStarsTextUI(stars);
		SetColor(rankColor);
	}

	public void SetPosition(Vector3 position)
	{
		Place(new Vector2(position.x, position.y));
	}

	private void Place(Vector2 position)
	{
		RectTransform.anchoredPosition = position;
		if (m_fadeByY)
		{
			SetAlpha(Mathf.Lerp(m_fadeFromAlpha, m_fadeToAlpha, Mathf.InverseLerp(m_fadeFromY, m_fadeToY, position.y)));
		}
	}

	public void SetAlpha(float alpha)
	{
		m_canvasGroup.alpha = alpha;
	}

	public void SetColor(Color color)
	{
		m_rankColorImage.color = color;
	}

	public void UpdateStarsTextUI(int stars)
	{
		m_starsText.text = stars.ToString();
	}

	/// <summary>
	/// Runs as a coroutine for the scale-up time; waiting on time rather than on the tween keeps
	/// the caller going if the row is destroyed meanwhile.
	/// </summary>
	public IEnumerator HighlightElement()
	{
		m_highlight.SetActive(true);
		LeanTween.scale(gameObject, Vector3.one * m_highlightScale, m_highlightDuration).setEase(LeanTweenType.easeOutBack);
		yield return new WaitForSeconds(m_highlightDuration);
	}

	public IEnumerator UnhighlightElement()
	{
		LeanTween.scale(gameObject, Vector3.one, m_highlightDuration).setEase(LeanTweenType.easeInOutSine);
		yield return new WaitForSeconds(m_highlightDuration);
		m_highlight.SetActive(false);
	}

	/// <summary>onComplete runs when the move ends; the manager counts these to know all rows have stopped.</summary>
	public void MoveTo(Vector3 target, float duration, Action onComplete)
	{
		LeanTween.value(gameObject, Place, RectTransform.anchoredPosition, new Vector2(target.x, target.y), duration)
			.setEase(LeanTweenType.easeOutBack)
			.setOnComplete(onComplete);
	}

	/// <summary>
	/// The alpha goes from fromAlpha at height fromY to toAlpha at toY as the row moves, so a row
	/// pushed out at the bottom fades while it crosses the last slot.
	/// </summary>
	public void Fade(float fromAlpha, float toAlpha, float fromY, float toY)
	{
		m_fadeByY = true;
		m_fadeFromAlpha = fromAlpha;
		m_fadeToAlpha = toAlpha;
		m_fadeFromY = fromY;
		m_fadeToY = toY;
		Place(RectTransform.anchoredPosition);
	}

	public void MovingPastPlayer()
	{
		m_animator.SetTrigger("MovingPastPlayer");
	}

	/// <summary>
	/// This rank row, now in the track, takes over from the extra rank row on top: that row fades
	/// out and is destroyed, then onDone runs.
	/// </summary>
	public void DeactivatePassedRank(StarTrackManager.StarTrackElement rankOnTop, Action onDone)
	{
		m_animator.SetTrigger("DeactivateRank");
		StarTrackItem top = rankOnTop.UIItem;
		LeanTween.value(top.gameObject, top.SetAlpha, top.m_canvasGroup.alpha, 0f, m_fadeDuration)
			.setOnComplete(() =>
			{
				Destroy(top.gameObject);
				onDone();
			});
	}

	/// <summary>The other element's row fades in over this one, which the manager then hides.</summary>
	public void ReplaceWith(StarTrackManager.StarTrackElement other)
	{
		StarTrackItem item = other.UIItem;
		item.SetAlpha(0f);
		LeanTween.value(item.gameObject, item.SetAlpha, 0f, 1f, m_fadeDuration);
	}
}
