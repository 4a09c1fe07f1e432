/*
 * Polls LevelManager every 0.1 s in an endless coroutine and writes the chosen value to a TextMesh
 * on the same object, or to a SpriteFontText when no TextMesh exists. Text is assigned only when
 * it differs from what is shown.
 */
using UnityEngine;
using System.Collections;

public class SimpleCounter : MonoBehaviour {
	public enum Data
	{
		Score,
		TurnsLeft,
		TargetScore,
        TimeLeft
	}

	[SerializeField]
	private Data m_data;


	private IEnumerator Start() {
        TextMesh textMesh = GetComponent<TextMesh>();
        SpriteFontText spriteTextMesh = GetComponent<SpriteFontText>();
        // The int.MaxValue start forces the first TimeLeft pass to format the time.
        int prevTimeLeft = int.MaxValue;
        while (true) {		
            string text = string.Empty;          
            string curText = textMesh ? textMesh.text : spriteTextMesh.Text;
			switch(m_data)
			{
			case Data.Score:
				text = LevelManager.Instance.Score.ToString();
				break;
			case Data.TurnsLeft:
				text = LevelManager.Instance.TurnsLeft.ToString();
				break;
			case Data.TimeLeft:
				// Reformats only when the whole-second value changes; otherwise the shown text is
				// kept, so no assignment happens.
				if (prevTimeLeft != (int)LevelManager.Instance.TimeLeft)
				{
					System.TimeSpan t = System.TimeSpan.FromSeconds(Mathf.Max((int)LevelManager.Instance.TimeLeft,0));
					// Negative time is clamped to zero; for example 65 s gives "1:05" and -3 s
					// gives "0:00".
					text = t.Minutes+":"+(t.Seconds < 10? "0":string.Empty)+t.Seconds;
				}
				else{
					text = curText;
				}

                prevTimeLeft = (int)LevelManager.Instance.TimeLeft;
				break;
			case Data.TargetScore:
				// Shows whichever goal is active, for example "Clear to 5"; with both active it
				// shows "Mixed", and with neither the text becomes empty.
				int condits = 0;
				if(LevelManager.Instance.ClearAllMirrors)
				{
					condits++;
					text = "Mirrors";
				}
				if(LevelManager.Instance.TargetItemsOnField >= 0)
				{
					condits++;
					text = "Clear to " + LevelManager.Instance.TargetItemsOnField;
				}
				if(condits > 1)
				{
					text = "Mixed";
				}
				break;
			}

            if (!curText.Equals(text)) {
                if (textMesh) {
                    textMesh.text = text;
                } else {
                    spriteTextMesh.Text = text;
                }
            }



            yield return new WaitForSeconds(0.1f);
		}
	}
}
