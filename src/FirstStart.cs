/*
 * Runs once at launch to route the player: first launch goes to level 0, later launches go to the
 * map. If a visible curtain sprite is present, this object survives the scene load and fades the
 * curtain out when GameManagerSceneLoaded is sent.
 */
using UnityEngine;

public class FirstStart : MonoBehaviour {
    public SpriteRenderer m_curtain;
    public float m_time = 0.5f;
   
	private void Start () 
    {
        // Without an active curtain, the popup overlay curtain is used instead and no fade handler
        // is connected.
        if(m_curtain && m_curtain.gameObject.activeInHierarchy)
        {
            DontDestroyOnLoad(gameObject);
            EventManager.Connect(Events.GameManagerSceneLoaded, OnGameManagerSceneLoaded);
        }
        else
        {
            PopupManager.Instance.ShowOverlayCurtain(true);
        }

        // A missing key defaults to 1, so only the very first run takes the level-0 branch.
        if(PlayerPrefs.GetInt("FirstTimeStart", 1) == 1)
        {
            PlayerPrefs.SetInt("FirstTimeStart", 0);
            GameManager.Instance.StartLevel(0);
        }
        else
        {
            GameManager.Instance.GoToMap();
        }
    }

    private void OnGameManagerSceneLoaded()
    {
        GameAnalytics.MeasureGameStarTime();

        // Unsubscribing here makes the fade run only once.
        EventManager.Disconnect(Events.GameManagerSceneLoaded, OnGameManagerSceneLoaded);

        LeanTween.alpha(m_curtain.gameObject, 0f, m_time).setOnComplete(() =>
        {
            // Outside the editor, the curtain sprite is destroyed and unused assets are unloaded
            // before this object removes itself.
            if (m_curtain && m_curtain.gameObject.activeInHierarchy && !Application.isEditor)
            {
                Destroy(m_curtain.sprite);
                Resources.UnloadUnusedAssets();
            }

            Destroy(gameObject);
        });

    }
}
