/*
 * Plays the level-complete sequence on the HUD and the board. StartAnimation starts the visual
 * effects and a coroutine that lowers the audio Success parameter to zero. It then either counts
 * down the remaining turns or calls the completion callback after a delay. When counting down,
 * DropItemWaves runs once per turn left: each run shoots sparks from the time bonus target to
 * random non-full columns, where new items appear and drop, and then schedules the next run until
 * the waves are used up. A limited number of these items are prismatic, drawn from one pool shared
 * by all waves. OnLevelReset stops the sequence, cancels the tweens scheduled on this object and
 * hides it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LevelCompleteAnimation : MonoBehaviour 
{
    [Header("Params")]
    [SerializeField]
    private float m_itemFlyTime = 0.7f;
    /// <summary>
    /// Total prismatic items for the whole sequence; m_prismaticsInWave caps how many one wave may
    /// use.
    /// </summary>
    [SerializeField]
    private int m_prismaticsCount = 3;
    [SerializeField]
    private int m_prismaticsInWave = 1;

    [Header("References")]
    [SerializeField]
    private SpriteFontText[] m_hudTurnsCountTexts;
    [SerializeField]
    private ParticleSystem[] m_hudParticles;
    [SerializeField]
    private GameObject m_flyingItemPrefab;
    [SerializeField]
    private GameObject m_flyingScoreTextPrefab;
    [SerializeField]
    private MirrorBall m_mirrorballEffect;
    [SerializeField]
    private SpotlightSystem m_spotlightEffect;

    [Header("Sfx")]
    [SerializeField]
    private AudioSource m_sfxCompleteText;
    [SerializeField]
    private AudioSource m_sfxShootSpark;
    [SerializeField]
    private AudioSource m_sfxSparkToItem;


    private Animator m_hudAnimator;
    private LevelGrid m_grid;
    /// <summary>
    /// Waves already dropped, compared against m_itemWavesCount, which holds the turns left when
    /// the animation started.
    /// </summary>
    private int m_itemsWave;
    private int m_itemWavesCount;
    /// <summary>
    /// Set to -1 before counting starts, so the first SetCounterValue writes to index 0.
    /// </summary>
    private int m_hudTurnsCountTextIndex;
    private int m_countValue;
    private System.Action m_onComplete;
    private List<int> m_columnIndices = new List<int>();
    private int m_prismaticsLeft;

    
    private void Awake()
    {
        m_hudAnimator = GetComponent<Animator>();
        m_mirrorballEffect.ResetBall();
        m_spotlightEffect.ResetLightSystem();
        EventManager.Connect(Events.LevelReset, OnLevelReset);
    }

    private void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelReset, OnLevelReset);
    }

    private void OnLevelReset()
    {
        //Fabric Audio
        Fabric.EventManager.Instance.PostEvent("Play/UI/LevelCompletedText/Appear", Fabric.EventAction.StopSound);

        // LeanTween.cancel removes the pending DropItemWaves and completion calls scheduled on
        // this object.
        StopAllCoroutines();
        LeanTween.cancel(gameObject);
        gameObject.SetActive(false);

        m_mirrorballEffect.ResetBall();
        m_spotlightEffect.ResetLightSystem();
    }

    public void StartAnimation(System.Action onComplete)
    {
        m_onComplete = onComplete;
        m_grid = LevelManager.Instance.Grid;
        m_itemsWave = 0;
        m_itemWavesCount = LevelManager.Instance.TurnsLeft;
        m_prismaticsLeft = m_prismaticsCount;

        m_mirrorballEffect.ShowBall();
        m_spotlightEffect.LightsOn(2.0f);

        m_hudAnimator.SetTrigger("CompletedText");
        m_hudAnimator.SetTrigger("TopFlash");

        m_hudParticles.ForEach(x => x.Play());
        //Fabric Audio
        Fabric.EventManager.Instance.PostEvent("Play/UI/LevelCompletedText/Appear", Fabric.EventAction.PlaySound);

        // The coroutine runs on GameManager, so StopAllCoroutines here does not stop it, and it
        // keeps running after this object is deactivated.
        GameManager.Instance.StartCoroutine(DrainSuccess());

        // Turns are counted down only when some are left and TimeLimit is negative; otherwise the
        // callback fires after 1.7 s.
        if (m_itemWavesCount > 0 && LevelManager.Instance.TimeLimit < 0)
        {
            m_hudTurnsCountTextIndex = -1;
            SetCounterValue(m_itemWavesCount, false);

            m_hudAnimator.SetTrigger("ShowCounter");
            m_hudAnimator.SetTrigger("ShineCounter");
            LeanTween.delayedCall(gameObject, 1.2f, DropItemWaves);

        }
        else
        {
            LeanTween.delayedCall(gameObject, 1.7f, m_onComplete);

            // Add score for left time.
            if (LevelManager.Instance.TimeLimit > 0 && LevelManager.Instance.TimeLeft > 0.0f)
            {
                LevelManager.Instance.AddScoreForLeftTime();
            }
        }
    }

    private IEnumerator DrainSuccess()
    {
        // Lowers the Success parameter linearly from its starting value toward zero over 10 s,
        // once per frame; after 2.5 s it stands at 75% of the start.
        float totalTime = 10.0f;
        float accTime = 0.0f;
        float originalSuccess = LevelManager.Instance.Success;
        float currentSuccess = originalSuccess;

        while (accTime < totalTime)
        {
            yield return new WaitForEndOfFrame();
            accTime += Time.deltaTime;
            currentSuccess = (1.0f - accTime / totalTime) * originalSuccess;
            Fabric.EventManager.Instance.SetParameter("Parameters/SuccessChanged", "Success", currentSuccess);
        }   
    }

    private void DropItemWaves()
    {
        // Only columns with an open row take part, and they are used in random order.
        m_columnIndices.Clear();

        for (int c = 0; c < m_grid.Width; c++)
        {
            if (m_grid.GetTopOpenRow(c) >= 0)
            {
                m_columnIndices.Add(c);
            }
        }

        m_columnIndices.Shuffle();

        int queueLength = LevelManager.Instance.TurnQueue.QueueLength;
        // Each chosen column gets one item, so a wave never puts two items in the same column. A
        // queue length of 3 with 5 open columns uses 3 columns.
        int itemsCount = Mathf.Min(queueLength, m_columnIndices.Count);
        int prismaticPer = m_prismaticsInWave;

        for (int i = 0; i < itemsCount; i++)
        {
            int column = m_columnIndices[i];
            // Spawn point is one cell above the top row of the column, and the spark flies to that
            // point.
            Vector3 cellPos = m_grid.GetCellCenter(column, m_grid.Height - 1) + Vector3.up * m_grid.CellSize;
            int topOpenRow = m_grid.GetTopOpenRow(column);

            if (topOpenRow >= 0)
            {
                // The spark starts at the HUD's time bonus target, converted into main-camera
                // world space.
                Vector3 worldPos = LevelCameras.WorldFromHudToMainPoint(LevelManager.Instance.TimeBonusesTarget.position);
                worldPos.z = -3.0f;

                GameObject sparkInstance = CFX_SpawnSystem.GetNextObject(m_flyingItemPrefab, true);
                sparkInstance.transform.position = worldPos;

                sparkInstance.GetComponent<Animation>().Play();

                //Fabric Audio
                Fabric.EventManager.Instance.PostEvent("Play/UI/TurnCounter/Spark", Fabric.EventAction.PlaySound);

                bool isPrizmatic = false;

                // The first m_prismaticsInWave items of each wave try to be prismatic, and each
                // one uses up one of m_prismaticsLeft. With 3 in total and 1 per wave, the first
                // item of waves 1 to 3 is prismatic and later waves get none.
                if (--prismaticPer >= 0)
                {
                    m_prismaticsLeft = --m_prismaticsLeft;

                    if (m_prismaticsLeft >= 0)
                    {
                        isPrizmatic = true;
                    }
                }

                GameObject prefabToInstance = (isPrizmatic) ? PuzzleData.Instance.m_prizmaticItemPrefab : PuzzleData.Instance.m_simpleItemPrefab;
                GameObject newItem = (GameObject)Instantiate(prefabToInstance, cellPos, Quaternion.identity);

                int color = Random.Range(0, PuzzleData.Instance.ColorsCount);
                int symbol = Random.Range(0, PuzzleData.Instance.SymbolsCount);
                LinkableItem item = newItem.GetComponent<LinkableItem>();
                item.SetColorAndSymbol(color, symbol);
                // The item is created and given its cell now, but stays inactive until the spark
                // arrives.
                item.SetCell(m_grid[column, topOpenRow]);
                newItem.SetActive(false);

                Vector3 targetPos = new Vector3(cellPos.x, cellPos.y, worldPos.z);
                LeanTween.move(sparkInstance, targetPos, m_itemFlyTime * 0.8f).setOnComplete(
                    () =>
                    {
                        // If the item was destroyed during the flight, Unity's object test fails
                        // and nothing happens.
                        if (newItem)
                        {
                            newItem.SetActive(true);
                            // Sends DragItem and then ItemDropped, the same pair a player's drop
                            // sends to an item.
                            item.ProcessEvent(Events.DragItem);
                            item.ProcessEvent(Events.ItemDropped);
                            
                            //Fabric Audio
                            Fabric.EventManager.Instance.PostEvent("Play/Game/Item/SpawnFromSpark", Fabric.EventAction.PlaySound);
                        }
                    }
                );
            }
        }

        m_itemsWave++;
        // The counter shows the waves still to come; with 5 turns left, it shows 3 after the
        // second wave.
        SetCounterValue(m_itemWavesCount - m_itemsWave);

        // Checked in every wave, so once no column is open, each remaining wave adds LeftTurnScore
        // and shows its own floating "+N" text.
        if (m_columnIndices.Count == 0)
        {
            LevelManager.Instance.AddBonusScore(LevelManager.Instance.LeftTurnScore);

            Vector3 scoreTextPos = LevelManager.Instance.Starbar.transform.position + Vector3.down * 1.0f;
            GameObject scoreText = (GameObject)Instantiate(m_flyingScoreTextPrefab, scoreTextPos, Quaternion.identity);
            Vector3 fixTextPosition = scoreText.transform.position;
            // Keeps the prefab's z instead of the star bar's.
            fixTextPosition.z = m_flyingScoreTextPrefab.transform.position.z;
            scoreText.transform.position = fixTextPosition;
            scoreText.GetComponent<SpriteFontNumber>().SetText("+" + LevelManager.Instance.LeftTurnScore.ToString());
            // The text eases down 1.2 units over 0.2 s while its alpha is faded to zero, and is
            // destroyed afterwards.
            LeanTween.moveLocalY(scoreText, scoreTextPos.y - 1.2f, 0.2f).setEase(LeanTweenType.easeOutSine);
            scoreText.GetComponent<SpriteFontNumber>().Alpha(0.0f, 0.5f, () => 
            {
                Destroy(scoreText, 0.1f);
            }, LeanTweenType.linear, 0.2f);
        }

        // Waves are m_itemFlyTime apart. After the last wave, the counter hides 1.2 s later and
        // the callback runs.
        if (m_itemsWave < m_itemWavesCount)
        {
            LeanTween.delayedCall(gameObject, m_itemFlyTime, DropItemWaves);
        }
        else
        {
            LeanTween.delayedCall(gameObject, 1.2f, () => 
                {
                    m_hudAnimator.SetTrigger("HideCounter");
                    
                    if (m_onComplete != null)
                    {
                        m_onComplete();
                    }
                });
        }
    }

    private void SetCounterValue(int newValue, bool animate = true)
    {
        m_countValue = newValue;
        // Cycles through the texts, so with two texts the writes go to 0, 1, 0, 1.
        m_hudTurnsCountTextIndex = (m_hudTurnsCountTextIndex + 1) % m_hudTurnsCountTexts.Length;
        m_hudTurnsCountTexts[m_hudTurnsCountTextIndex].Text = m_countValue.ToString();

        if (animate)
        {
            m_hudAnimator.SetTrigger("Next");

            //Fabric Audio
            Fabric.EventManager.Instance.PostEvent("Play/UI/TurnCounter/Turn", Fabric.EventAction.PlaySound);

            // A value of zero or below also turns the counter red.
            if (m_countValue <= 0)
            {
                m_hudAnimator.SetTrigger("Red");
            }
        }
    }
}
