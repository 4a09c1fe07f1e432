/*
 * Every 0.2 s pushes turns left, or remaining time as m:ss clamped at zero, to the
 * SpriteFontNumber required on the same object, setting the text on each tick even when it is
 * unchanged.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SpriteFontNumber))]
public class SpriteFontCounter : MonoBehaviour {
	public enum Data
	{
		TurnsLeft,
        TimeLeft
	}

	[SerializeField]
	private Data m_data;
	private const float TIME_TO_UPDATE = 0.2f;
	private IEnumerator Start() {
		SpriteFontNumber spriteFontNumber = GetComponent<SpriteFontNumber>();
        
		while(true)
		{	
			switch(m_data)
			{
			case Data.TurnsLeft:
				spriteFontNumber.SetText(LevelManager.Instance.TurnsLeft.ToString());
				break;
			case Data.TimeLeft:
					System.TimeSpan t = System.TimeSpan.FromSeconds(Mathf.Max((int)LevelManager.Instance.TimeLeft, 0));
					string timerString = t.Minutes+":"+(t.Seconds < 10? "0":string.Empty)+t.Seconds;

                    spriteFontNumber.SetText(timerString);
				break;
			}
			
			yield return new WaitForSeconds(TIME_TO_UPDATE);
		}
	}
}
