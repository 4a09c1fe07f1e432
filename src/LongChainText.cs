/*
 * Shows a sprite that pops up over a board position when a chain reaches a length listed in the
 * m_lengthToSprite table. Show moves the object to the HUD point, picks a sprite, then uses
 * LeanTween to scale and raise it, flash, fade and switch it off. Awake and LevelReset keep the
 * sprite hidden until the next Show.
 */
using UnityEngine;

public class LongChainText : MonoBehaviour
{
	[System.Serializable]
	public class LengthSprite
	{
		public int chainlLength;
		public Sprite sprite;
	}
	
	[SerializeField]
	SpriteRenderer		m_back;
	[SerializeField]
	SpriteRenderer		m_backgroundSparkEffectSprite;
	[SerializeField]
	Animator			m_backgroundSparkEffect;
	[SerializeField]
	Animator			m_flashEffect;
	
	[SerializeField]
	LengthSprite[] 		m_lengthToSprite; 

	[Header("Animation")]
	[SerializeField]
	float m_scaleTime = 0.3f;
	[SerializeField]
	float m_moveUpSpeed = 0.4f;
	[SerializeField]
	float m_hideTime = 1.0f;


	/// <summary>
	/// Turn index recorded by Show; it is -1 until the first Show and after each level reset.
	/// </summary>
	int m_lastTurnIndex = -1;

	void Awake()
	{
		m_back.enabled = false;

		m_backgroundSparkEffect.gameObject.SetActive(false);
	}

	// Use this for initialization
	void Start () 
	{
		EventManager.Connect(Events.LevelReset, LevelReset);
	}

	void OnDestroy()
	{
		EventManager.Disconnect(Events.LevelReset, LevelReset);
	}


	void LevelReset()
	{
		m_back.enabled = false;
		m_lastTurnIndex = -1;
	}
	
	public void Show(int groupLength, Vector3 position)
	{		
		transform.position = LevelCameras.WorldFromMainToHudPoint(position);
		
		if(LevelManager.Instance.TurnIndex != m_lastTurnIndex)
		{
			m_lastTurnIndex = LevelManager.Instance.TurnIndex;
		}

		// Entry 0's length is the threshold below which nothing shows, so the table must not be
		// empty. Because entry 0 passes this test, GetLengthSprite always finds an entry here.
		if(groupLength >= m_lengthToSprite[0].chainlLength)
		{
			var lengthSprite = GetLengthSprite(groupLength);

			// 文本
			m_back.enabled = true;
			m_back.sprite = lengthSprite.sprite;
			m_backgroundSparkEffectSprite.sprite = lengthSprite.sprite;
			var color = m_back.color;
			color.a = 1.0f;
			m_back.color = color;
			m_back.transform.localPosition = Vector3.zero;
			// Cancelling running tweens lets a new Show restart cleanly instead of mixing with an
			// unfinished fade or move.
			LeanTween.cancel(m_back.gameObject);
			
			m_back.transform.localScale = Vector3.zero;
			
			LeanTween.moveLocal(m_back.gameObject, Vector3.up * m_moveUpSpeed * m_hideTime, m_scaleTime).setEase(LeanTweenType.easeInBack);

			m_backgroundSparkEffect.gameObject.SetActive(true);
			m_backgroundSparkEffect.SetTrigger("PlayEffect");

			// After the pop-in, the flash plays and the sprite fades out over m_hideTime while
			// rising 0.25 more; the spark effect is switched off here.
			LeanTween.scale(m_back.gameObject, Vector3.one, m_scaleTime).setOnComplete(()=>{
				m_flashEffect.SetTrigger("PlayEffect");
				LeanTween.alpha(m_back.gameObject, 0, m_hideTime).setOnComplete(()=>{
					m_back.enabled = false;
				});
				LeanTween.moveY(m_back.gameObject, m_back.transform.position.y + 0.25f, m_hideTime);

				m_backgroundSparkEffect.gameObject.SetActive(false);
			});
		}
	}


	/// <summary>
	/// Scans from the last entry down and returns the first whose length is met, or null. With
	/// lengths 5, 8, 12 and a group of 9, entry 12 fails and entry 8 is returned.
	/// </summary>
	LengthSprite GetLengthSprite(int groupLength)
	{
		int index = -1;
		int count = m_lengthToSprite.Length;
		while(--count >= 0)
		{
			if(groupLength >= m_lengthToSprite[count].chainlLength)
			{
				index = count;
				break;
			}
		}		
		
		return (index >= 0) ? m_lengthToSprite[index] : null;
	}
}
