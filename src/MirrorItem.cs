/*
 * Grid obstacle that breaks when a matching item acts on it, then scatters fragments that fly to
 * the challenge icon and award mirror score. A small state machine starts idle and leaves it on an
 * item-destroy or golden-hammer event, and both paths run the same break effects. A flip mirror
 * toggles its flipped state at each level turn end, and a flipped mirror refuses Break. Colour -1
 * means unset and is randomised, while a colour equal to ColorsCount is universal.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class MirrorItem : BaseItem
{
    [SerializeField]
    private FSM m_fsm = new FSM();

    [SerializeField]
    private int m_colorIndex = -1;

    [SerializeField]
    private GameObject m_back;
    [SerializeField]
    private GameObject m_fragment;
    [SerializeField]
    List<GameObject> m_fragments;

    [SerializeField] private float m_fragmentOffsetZ = -0.1f; 
    [SerializeField] private float m_fragmentScale = 0.5f; 


    [SerializeField]
    private bool m_isFlipMirror;

    [SerializeField]
    private SpriteRenderer m_flipCurtain;

    [SerializeField]
    private bool m_isFlipped;

    [SerializeField]
    private GameObject m_flipMark;

    public int ColorIndex
    {
        get { return m_colorIndex; }
    }

    public bool IsUniversal
    {
        // Universal mirrors break under any item in Break, whatever its colour.
        get { return m_colorIndex == PuzzleData.Instance.ColorsCount; }
    }

    public bool IsFlipped
    {
        get { return m_isFlipped; }
    }

    protected override void Awake()
    {
        base.Awake();

        // A configured colour of -1 is replaced by a random one, which may be the universal value.
        if (m_colorIndex == -1)
        {
            SetColor(GetRandomColorIndex());
        }

        // The curtain is set immediately rather than through the Flip trigger, so it starts in its
        // saved state.
        UpdateFlipCurtainState(true);

        EventManager.Connect(Events.LevelTurnEnd, OnTurnEnd);

        m_fsm.Start(BuildFSM(), gameObject);
    }

    public override void OnDestroy()
    {
        base.OnDestroy();

        EventManager.Disconnect(Events.LevelTurnEnd, OnTurnEnd);
    }

    private void OnTurnEnd()
    {
        if (m_isFlipMirror)
        {
            Fabric.EventManager.Instance.PostEvent("Play/Game/Mirror/Turn");
            m_isFlipped = !m_isFlipped;
            UpdateFlipCurtainState();
        }
    }

    /// <summary>
    /// With immediate, the curtain colour is set and the Closed or Opened state is played directly.
    /// Otherwise the Flip trigger lets the animator run the change.
    /// </summary>
    private void UpdateFlipCurtainState(bool immediate=false)
    {
        m_flipCurtain.gameObject.SetActive(m_isFlipMirror);
        if (m_isFlipMirror)
        {
            if (immediate)
            {
                var color = PuzzleData.Instance.mirrorFlipCurtainColors[m_colorIndex];
                if (Application.isEditor && !Application.isPlaying)
                {
                    // make editor preview visible
                    color.a = m_isFlipped ? 1 : 0;
                }
                m_flipCurtain.color = color;
                m_flipCurtain.GetComponent<Animator>().Play(m_isFlipped ? "Closed" : "Opened");
            }
            else
            {
                m_flipCurtain.GetComponent<Animator>().SetTrigger("Flip");
            }
        }
    }

    private int GetRandomColorIndex()
    {
        // The int overload's upper bound is exclusive, so this yields 0 through ColorsCount, where
        // the top value is the universal mirror.
        return UnityEngine.Random.Range(0, PuzzleData.Instance.ColorsCount + 1);
    }

    public override void ProcessEvent(Events eventId)
    {
        m_fsm.ProcessEvent(eventId);
    }

    public override bool IsIdle()
    {
        // The mirror counts as idle only while the FSM is in its idle state, so a breaking mirror
        // reports busy until it is destroyed.
        return StateNameIdle.Equals(m_fsm.CurrentStateName);
    }

    private FSM.State BuildFSM()
    {
        var idleState = new FSM.State()
        {
            name = StateNameIdle, 
            fsm = m_fsm
        };

        var destroyingState = new FSM.State()
        {
            name = "Destroying",
            fsm = m_fsm,
            onEnter = DestroyingEnter
        };
        var goldenHammerHitState = new FSM.State()
        {
            name = "GoldenHammerHit",
            fsm = m_fsm,
            onEnter = GoldenHammerHitEnter
        }; 

        {   // transitions
            idleState.AddTransition(new FSM.Transition()
            {
                to = destroyingState,
                processEvent = eventId => eventId == Events.ItemDestroy
            });

            idleState.AddTransition(new FSM.Transition()
            {
                to = goldenHammerHitState,
                processEvent = eventId => eventId == Events.GoldenHammerHitItem
            });
        }

        return idleState;
    }

    /// <summary>
    /// Counts the broken mirror here because this path bypasses Break, which does its own counting.
    /// </summary>
    private void GoldenHammerHitEnter(FSM.State state)
    {
        GameProgress.Instance.AddBrokenMirror(m_colorIndex, 1);
        DestroyingEnter(state);
    }

    /// <summary>
    /// Hides the back, spawns particles and a score popup, and fades the back out. The whole object
    /// is destroyed after 0.2 seconds, and five fragments are launched.
    /// </summary>
    private void DestroyingEnter(FSM.State state)
    {
        EventManager.SendSimpleEvent(Events.MirrorCollected);

        m_back.renderer.enabled = false;

        var someParticle = CFX_SpawnSystem.GetNextObject(PuzzleData.Instance.psMirrorBreak, true);
        someParticle.transform.position = transform.position + transform.forward * 0.1f;
        someParticle.particleSystem.Play(true);

        LeanTween.alpha(m_back, 0.0f, 0.2f).setOnComplete(() =>
            {
                Destroy(gameObject);
            });

        Fabric.EventManager.Instance.PostEvent("Play/Game/Mirror/Break");
        Vector3 scorePosition = transform.position;
        var score = ChainScore.Instantiate(scorePosition);
        score.SetValue(LevelManager.Instance.MirrorScore);
        score.Animate(0.2f);

        CreateFlyingMirrorFragmentPrefabs(5);
    }

    /// <summary>
    /// Fragments come from a spawn pool. If the first one cannot be obtained, the score is added at
    /// once and no fragments fly. A later miss just stops the loop, because only fragment 0 adds
    /// score, on arrival.
    /// </summary>
    private void CreateFlyingMirrorFragmentPrefabs(int count)
    {
        for (int i = 0; i < count; ++i)
        {
            var fragment = CFX_SpawnSystem.GetNextObject(m_fragment, true);

            if (fragment == null)
            {
                if (i == 0) // add score anyway
                {
                    LevelManager.Instance.AddBonusScore(LevelManager.Instance.MirrorScore);
                }
                break;
            }

            fragment.SetActive(true);

            var spriteRenderer = fragment.GetComponent<SpriteRenderer>();
            // Colour sprites are indexed colourIndex + 1, so colour -1 maps to slot 0.
            spriteRenderer.sprite = PuzzleData.Instance.mirrorFragmentsColors[m_colorIndex + 1];

            float cellSize = LevelManager.Instance.Grid.CellSize * 0.5f;
            
            fragment.transform.position = m_back.transform.position + (Vector3)(UnityEngine.Random.insideUnitCircle * cellSize * 0.6f) + Vector3.forward * m_fragmentOffsetZ;
            fragment.transform.rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0.0f, 360.0f), Vector3.forward);
            fragment.transform.localScale = Vector3.one * m_fragmentScale;

            {
                var scoreWorldPosition = LevelCameras.WorldFromHudToMainPoint(LevelManager.Instance.ChallengeIconGroup.position);
                scoreWorldPosition.z = fragment.transform.position.z;
                var difference = scoreWorldPosition - fragment.transform.position;

                Vector3 firstMovement = Vector3.left * Mathf.Abs(difference.x);
                // The path points are offset left by the full horizontal distance, with the middle
                // point also raised by half the vertical distance; for example, a difference of
                // (3, 4) gives offsets of (-3, 0) and (-3, 2).
                Vector3 middleMovement = Vector3.left * Mathf.Abs(difference.x) + Vector3.up * (Mathf.Abs(difference.y) * 0.5f);

                var targetArray = new Vector3[]
                {
                    fragment.transform.position,
                    fragment.transform.position + middleMovement, 
                    fragment.transform.position + firstMovement, 
                    scoreWorldPosition 
                };

                bool isAddScore = i == 0;
                // Each fragment flies for 0.5 to 1.5 seconds, and the starts are staggered by 0.05
                // seconds, so fragment 4 leaves 0.2 seconds after fragment 0.
                var time = 0.5f + UnityEngine.Random.Range(0.0f, 1.0f);

                float delay = 0.05f * i;

                fragment.GetComponent<MirrorFragment>().Animate();
                // Only fragment 1 plays the target effect, timed to halfway through its flight
                // after its delay.
                if (i == 1)
                    fragment.GetComponent<MirrorFragment>().PlayEffectOnTarget(scoreWorldPosition, delay + time * 0.5f);

                LeanTween.move(fragment, targetArray, time).setEase(LeanTweenType.easeOutExpo).setDelay(delay).setOnComplete(
                   () =>
                {
                    if (isAddScore)
                    {
                        LevelManager.Instance.AddBonusScore(LevelManager.Instance.MirrorScore);
                    }
                    
                    fragment.SetActive(false);
                });
            }
        }
    }

    public void Break(LinkableItem itemOnMirror)
    {
        // A flipped flip mirror is closed and ignores breaking.
        if (m_isFlipMirror && m_isFlipped)
            return;

        if (IsUniversal || itemOnMirror.CanColorLink(m_colorIndex))
        {
            m_fsm.ProcessEvent(Events.ItemDestroy);
            GameProgress.Instance.AddBrokenMirror(m_colorIndex, 1);
        }
    }

    public void SetColor(int colorIndex)
    {
        m_colorIndex = colorIndex;
        m_back.GetComponent<SpriteRenderer>().sprite = PuzzleData.Instance.mirrorColors[m_colorIndex + 1];
    }

    void Update()
    {
        m_fsm.Update();
    }

    public override Dictionary<string, object> GetData()
    {
       
        var data = new Dictionary<string, object>();
        data.Add("ColorIndex", ColorIndex);
        data.Add("isFlipMirror", m_isFlipMirror);
        data.Add("isFlipped", m_isFlipped);
        return data; 
    }

    public override void SetData(Dictionary<string, object> data)
    {
        int colorIndex = (int)data["ColorIndex"];
        // In play mode, saved colour -1 is re-randomised so it keeps a real colour instead of the
        // unset value.
        if (Application.isPlaying && colorIndex == -1)
        {
            // this is a mirror from old layout and color was randomly set early in RebuildLevel()
            // we don't want to take it away
            colorIndex = GetRandomColorIndex();
        }
        SetColor(colorIndex);

        // Both flip keys are optional. When one is absent, the current field value is kept.
        if (data.ContainsKey("isFlipMirror"))
            m_isFlipMirror = (bool)data["isFlipMirror"];
        if (data.ContainsKey("isFlipped"))
            m_isFlipped = (bool)data["isFlipped"];
        UpdateFlipCurtainState(true);
    }

    public void SetFlipMirror(bool isFlipMirror, bool isFlipped)
    {
        if (m_flipMark != null)
            m_flipMark.SetActive(isFlipMirror);
        m_isFlipMirror = isFlipMirror;
        m_isFlipped = isFlipped;
        UpdateFlipCurtainState(true);
    }
}
