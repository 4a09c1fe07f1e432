/*
 * Runs a one-shot in-level tutorial as a small state machine. Idle waits until the first player
 * move sets m_isStarted, then goes to a Booster step if a booster dialog is assigned, otherwise
 * straight to InfoAndTouch. The Booster step dims the scene, locks the HUD, slides a dialog in,
 * and on a button click grants the booster and fires it before moving on. InfoAndTouch shows an
 * info dialog and/or limits taps to one grid cell, walking through m_inputCells tap by tap.
 * Leaving InfoAndTouch destroys the tutorial object, and a level reset restores everything and
 * restarts from Idle.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
    
	/// <summary>
	/// Successive (column, row) targets used after the starting cell; components are truncated to
	/// int.
	/// </summary>
	[SerializeField] private Vector2[] m_inputCells;
    [SerializeField] private GameObject m_cellMarkPrefab;

    [SerializeField] private GameObject m_hudLockLayer;
	[SerializeField] private GameObject m_dimOverlayPrefab;

    [Header("Step Booster")]
    [SerializeField] private PuzzleData.BoosterId m_boosterId = PuzzleData.BoosterId.Unknown;
    [SerializeField] private RectTransform m_boosterDialog;
    [SerializeField] private GameObject m_boosterButtonHighlight;

    [Header("Step InfoAndTouch")]
    [SerializeField] private RectTransform m_infoDialog;
    /// <summary>
    /// Starting target cell; a negative column or row means taps are not restricted to a cell.
    /// Awake copies both so a reset can undo the advancing through m_inputCells.
    /// </summary>
    [SerializeField] private int m_inputCellColumn = -1;
    [SerializeField] private int m_inputCellRow = -1;

    [SerializeField] private GameObject m_characterPrefab;
    [SerializeField] private bool m_flipCharacter = false;

    [SerializeField] private bool m_isRunOnLoad = true;

    /// <summary>
    /// Infinity marks "no custom position"; Start tests x for infinity before using it.
    /// </summary>
    private Vector3 m_customBoosterButtonPos = Vector3.one * float.PositiveInfinity;
 
    public bool IsRunOnLoad
    {
        get { return m_isRunOnLoad; }
    }

    public PuzzleData.BoosterId BoosterId
    {
        get { return m_boosterId; }
    }

    public void SetBoosterButtonPosition(Vector3 pos)
    {
        m_customBoosterButtonPos = pos;
        // Puts the highlight 0.1 below the HUD lock layer's z.
        m_customBoosterButtonPos.z = m_hudLockLayer.transform.position.z - 0.1f;
    }

    private Rect m_allowedInputRect;
    private bool m_isStarted;
    private bool m_isBoosterDialogOpen;
    private Canvas m_canvas;
    /// <summary>
    /// Kept so OnLevelReset can restart the machine from Idle.
    /// </summary>
    private FSM.State m_startState;
    private GameObject m_boosterPanel;
	
	private Animator m_characterAnimator;
	private GameObject m_cellMark;
	private LMBackgroundDimOverlay m_dimOverlay;

    [SpaceAttribute(20)][SerializeField] private FSM m_fsm = new FSM();
    /// <summary>
    /// Seconds after entering InfoAndTouch before taps are accepted.
    /// </summary>
    [SerializeField] private float m_infoAndTouchInputDelay = 0.5f;
    private bool m_isInfoAndTouchInputEnabled;
    /// <summary>
    /// Next entry of m_inputCells to use.
    /// </summary>
    private int m_inputCellIndex;
    /// <summary>
    /// Set only when a press lands on the allowed cell, so a release counts only after a valid
    /// press.
    /// </summary>
    private bool m_touchStarted;
    private int m_startCellColumn;
    private int m_startCellRow;

    #region MonoBehaviour

    private void Awake()
    {
        m_startCellColumn = m_inputCellColumn;
        m_startCellRow = m_inputCellRow;
        LevelManager.Instance.SetAllowedInputCell(-1, -1);
        // The first player move calls Open, which lets Idle leave.
        EventManager.Connect(Events.LevelPlayerMove, Open);
    }

    private void Start()
    {
		// The cell mark is created under this object and hidden until InfoAndTouch enables input.
		m_cellMark = Instantiate(m_cellMarkPrefab, transform.position, transform.rotation) as GameObject;
		m_cellMark.transform.parent = transform;
		m_cellMark.SetActive(false);

        GameObject dimView = Instantiate(m_dimOverlayPrefab) as GameObject;
        dimView.transform.parent = transform;
        m_dimOverlay = dimView.GetComponent<LMBackgroundDimOverlay>();

        if (m_characterPrefab)
        {
            var character = Instantiate(m_characterPrefab, transform.position, transform.rotation) as GameObject;
            character.transform.parent = transform;
            
            m_characterAnimator = character.GetComponent<Animator>();

            var align = character.GetComponent<AlignToCamera>();
            if (align)
            {
                align.SetTargetCamera(LevelCameras.HudCamera);
            }

            if (m_flipCharacter)
            {
                Vector3 scale = character.transform.localScale;
                scale.x *= -1;
                character.transform.localScale = scale;
            }
        }

        if (m_boosterButtonHighlight != null)
        {
            // Uses whichever BoosterButton is found first; its parent is the panel hidden while
            // the highlight sits in its place.
            BoosterButton boosterButton = FindObjectOfType<BoosterButton>();
            m_boosterPanel = boosterButton.transform.parent.gameObject;
            Vector3 pos = (boosterButton.transform.position);
            pos.z = m_boosterButtonHighlight.transform.position.z;
            // The highlight goes over the real button unless SetBoosterButtonPosition ran before
            // this Start.
            m_boosterButtonHighlight.transform.position = (float.IsInfinity(m_customBoosterButtonPos.x)) ? pos : m_customBoosterButtonPos;
        }
        m_canvas = GameObject.FindGameObjectWithTag("HUDCanvas").GetComponent<Canvas>();

        EventManager.Connect(Events.LevelReset, OnLevelReset);

        // Started last because the states' callbacks use the objects created above.
        m_fsm.Start(BuildFSM(), gameObject);
    }

	private void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelPlayerMove, Open);
        EventManager.Disconnect(Events.LevelReset, OnLevelReset);
    }

    #endregion

    #region FSM
    
    private FSM.State BuildFSM()
    {
        FSM.State idleState;
        FSM.State boosterState;
        FSM.State infoAndTouchState;
        FSM.State terminalState;

        m_startState = idleState = new FSM.State
        {
            fsm = m_fsm,
            name = "Idle",
        };

        boosterState = new FSM.State
        {
            fsm = m_fsm,
            name = "Booster",
            onEnter = EnterBooster,
            onExit = ExitBooster,
        };
		
        infoAndTouchState = new FSM.State
        {
            fsm = m_fsm,
            name = "InfoAndTouch",
            onEnter = EnterInfoAndTouch,
            onExit = ExitInfoAndTouch,
            onUpdate = UpdateInfoAndTouch,
        };
        
        terminalState = new FSM.State
        {
            fsm = m_fsm,
            name = "Terminal",
        };
        idleState.AddTransition(new FSM.Transition
        {
            to = infoAndTouchState,
            condition = (f,t) => { return m_isStarted && (m_boosterDialog == null); },
        });
        idleState.AddTransition(new FSM.Transition
        {
            to = boosterState,
            condition = (f, t) => { return m_isStarted && (m_boosterDialog != null); },
        });
        boosterState.AddTransition(new FSM.Transition
        {
            to = infoAndTouchState,
            processEvent = (e) => { return e == Events.AnimationComplete; }
        });
        infoAndTouchState.AddTransition(new FSM.Transition
        {
            to = terminalState,
            processEvent = (e) => { return e == Events.AnimationComplete; }
        });

        return idleState;
    }
    
    private void EnterBooster(FSM.State state)
    {
        m_dimOverlay.Show();
        m_isBoosterDialogOpen = true;
        m_hudLockLayer.SetActive(true);
        if (m_boosterButtonHighlight)
        {
            m_boosterButtonHighlight.SetActive(true);
            // The panel hides while the highlight stands in for the booster button.
            m_boosterPanel.SetActive(false);
        }
        if (m_characterAnimator)
        {
            m_characterAnimator.SetTrigger("Show");
        }

        m_boosterDialog.SetParent(m_canvas.transform, true);
        m_boosterDialog.localScale = Vector3.one;
        var pos = m_boosterDialog.localPosition;
        // Moves the dialog up half the canvas height, then tweens it back to its original y. For
        // example, on a 1920-high canvas it starts 960 higher and slides down over 0.5 s.
        m_boosterDialog.localPosition += Vector3.up * (m_canvas.transform as RectTransform).sizeDelta.y * 0.5f;
        LeanTween.moveLocalY(m_boosterDialog.gameObject, pos.y, 0.5f).setEase(LeanTweenType.easeOutSine);

        m_boosterDialog.gameObject.SetActive(true);

        LevelManager.Instance.SetAllowedInputCell(-1, -1);
    }

    private void ExitBooster(FSM.State state)
    {
        m_hudLockLayer.SetActive(false);
        if (m_boosterButtonHighlight)
        {
            m_boosterButtonHighlight.SetActive(false);
            m_boosterPanel.SetActive(true);
        }
        m_boosterDialog.SetParent(transform, true);
        m_boosterDialog.gameObject.SetActive(false);
		m_cellMark.SetActive(false);

        // On the first pass m_inputCellIndex is still 0, so this hides the character only when
        // m_inputCells is empty.
        if (m_inputCells.Length == 0 || m_inputCellIndex >= m_inputCells.Length)
		{
			if (m_characterAnimator)
	        {
                m_characterAnimator.SetTrigger("Hide");
	        }
		}
		
        // The Booster step ends with a reset; InfoAndTouch sets its own allowed cell after its
        // delay.
        LevelManager.Instance.ResetAllowedInputCell();
    }

    private void EnterInfoAndTouch(FSM.State state)
    {
        if (m_infoDialog == null)
		{
            // With no info dialog and no target cell there is nothing to show, so the step asks at
            // once for the move to Terminal.
            if (m_inputCellColumn < 0 || m_inputCellRow < 0)
			{
				m_fsm.ProcessEvent(Events.AnimationComplete);
				return;
			}
		}
		
        m_dimOverlay.Show();

        // Restarts the walk through m_inputCells from the first entry.
        m_inputCellIndex = 0;
        if (m_inputCellColumn >= 0 && m_inputCellRow >= 0)
        {
            // Positions the mark on the starting cell now but keeps it hidden until the input
            // delay ends.
            Vector3 cellMarkPos = LevelManager.Instance.Grid.GetCellCenter(m_inputCellColumn, m_inputCellRow);
            cellMarkPos.z = m_cellMark.transform.position.z;
			m_cellMark.transform.position = cellMarkPos;
        }

        m_hudLockLayer.SetActive(true);
		
		if (m_infoDialog)
		{
	        m_infoDialog.SetParent(m_canvas.transform, true);
	        m_infoDialog.localScale = Vector3.one;
	        // Slides in from one canvas width to the left to local x 0, whatever its x was before.
	        m_infoDialog.localPosition += Vector3.left * (m_canvas.transform as RectTransform).sizeDelta.x;
	        m_infoDialog.gameObject.SetActive(true);
	        LeanTween.moveLocalX(m_infoDialog.gameObject, 0, 0.5f).setEase(LeanTweenType.easeOutSine);
		}
		
		if (m_characterAnimator)
        {
            m_characterAnimator.SetTrigger("Show");
        }
        
        // Cleared here and set after the delay, so taps during the intro slide are ignored.
        LevelManager.Instance.SetAllowedInputCell(-1, -1);
        m_isInfoAndTouchInputEnabled = false;

        LeanTween.delayedCall(gameObject, m_infoAndTouchInputDelay, () =>
        {
            m_isInfoAndTouchInputEnabled = true;
            if (m_inputCellColumn >= 0 && m_inputCellRow >= 0)
            {
				m_cellMark.SetActive(true);
                LevelManager.Instance.SetAllowedInputCell(m_inputCellColumn, m_inputCellRow);
                // The world-space rect that presses and releases are tested against.
                m_allowedInputRect = LevelManager.Instance.Grid.GetCellRect(m_inputCellColumn, m_inputCellRow);
            }
            else
            {
                LevelManager.Instance.ResetAllowedInputCell();
            }
        });
    }

    private void ExitInfoAndTouch(FSM.State state)
    {
        LevelManager.Instance.ResetAllowedInputCell();

        m_dimOverlay.Hide();

        m_cellMark.SetActive(false);
        m_hudLockLayer.SetActive(false);
		if (m_characterAnimator)
        {
            m_characterAnimator.SetTrigger("Hide");
        }
		
        if (m_infoDialog)
        {
            // Slides the dialog out one canvas width to the left and then destroys the whole
            // tutorial. Without an info dialog, destruction simply waits 0.5 s.
            LeanTween.moveLocalX(m_infoDialog.gameObject, -(m_canvas.transform as RectTransform).sizeDelta.x, 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
            {
                m_infoDialog.SetParent(transform, true);
                m_infoDialog.gameObject.SetActive(false);
                Destroy(gameObject);
            });
        }
        else
        {
            Destroy(gameObject, 0.5f); 
        }
    }
    
    private void UpdateInfoAndTouch(FSM.State state)
    {
        if (m_isInfoAndTouchInputEnabled)
        {
            // Converted once per frame and used for both the press and release checks.
            var mouseWorldPos = LevelCameras.MainCamera.ScreenToWorldPoint(Input.mousePosition);
            if (Input.GetMouseButtonDown(0))
            {
				// Any tap counts when no target cell is set.
				if (m_inputCellColumn < 0 || m_inputCellRow < 0 || m_allowedInputRect.Contains(mouseWorldPos))
				{	
					if (m_characterAnimator)
		            {
                        m_characterAnimator.SetTrigger("Hide");
		            }
					
                    m_touchStarted = true;
                }
            }
			
            if (m_touchStarted && Input.GetMouseButtonUp(0))
            {
                m_touchStarted = false;
				
                // The release must also fall inside the cell, so dragging off it cancels the tap.
                if (m_inputCellColumn < 0 || m_inputCellRow < 0 || m_allowedInputRect.Contains(mouseWorldPos))
                {
                    // For example, start cell (2,3) with m_inputCells [(4,3),(4,5)]. A tap on
                    // (2,3) moves the target to (4,3) and the index to 1, and the next tap moves
                    // it to (4,5) and the index to 2. The tap after that reaches the else branch
                    // and ends the step.
                    if (m_inputCells.Length > 0 && m_inputCellIndex < m_inputCells.Length)
                    {
                        if (m_inputCellColumn >=0 && m_inputCellRow >= 0)
                        {
                            m_inputCellColumn = (int)m_inputCells[m_inputCellIndex].x;
                            m_inputCellRow = (int)m_inputCells[m_inputCellIndex].y;
                            m_inputCellIndex++;

                            Vector3 cellMarkPos = LevelManager.Instance.Grid.GetCellCenter(m_inputCellColumn, m_inputCellRow);
                            cellMarkPos.z = m_cellMark.transform.position.z;
                            m_cellMark.transform.position = cellMarkPos;

                            LevelManager.Instance.SetAllowedInputCell(m_inputCellColumn, m_inputCellRow);
                            m_allowedInputRect = LevelManager.Instance.Grid.GetCellRect(m_inputCellColumn, m_inputCellRow);
                        }
                    }
                    else
                    {
                        // Ends the step; leaving InfoAndTouch hides everything and destroys this
                        // object.
                        m_fsm.ProcessEvent(Events.AnimationComplete);
                    }
                }
            }
        }
    }

    #endregion
    
    #region Events

    public void Open()
    {
        // Only the first move matters; Idle reads m_isStarted on its next update.
        if (!m_isStarted)
        {
            LevelManager.Instance.SetAllowedInputCell(-1, -1);
            m_isStarted = true;
        }
    }

    private void OnLevelReset()
    {
        // Cancels tweens on this object, including a pending input-delay call.
        LeanTween.cancel(gameObject);

        m_isStarted = false;
        m_isBoosterDialogOpen = false;
        // Restores the starting cell that tapping through m_inputCells had advanced.
        m_inputCellColumn = m_startCellColumn;
        m_inputCellRow = m_startCellRow;
        m_hudLockLayer.SetActive(false);
        m_cellMark.SetActive(false);

        if (m_infoDialog)
        {
            LeanTween.cancel(m_infoDialog.gameObject);
            m_infoDialog.SetParent(transform, true);
            m_infoDialog.gameObject.SetActive(false);
            m_infoDialog.localScale = Vector3.one;
        }

        if (m_boosterDialog != null)
        {
            LeanTween.cancel(m_boosterDialog.gameObject);
            m_boosterDialog.SetParent(transform, true);
            m_boosterDialog.gameObject.SetActive(false);
            m_boosterDialog.localScale = Vector3.one;
        }

        if (m_boosterButtonHighlight)
        {
            m_boosterButtonHighlight.SetActive(false);
            m_boosterPanel.SetActive(true);
        }
        if (m_characterAnimator)
        {
            m_characterAnimator.Play("Idle");
        }

        // Back in Idle with m_isStarted false, the tutorial waits for the next player move.
        m_fsm.Start(m_startState, gameObject);
    }

    private void OnClickBoosterButton(PuzzleData.BoosterId boosterId)
    {
        // m_isBoosterDialogOpen is cleared right away, so repeat clicks during the slide-out do
        // nothing.
        if (m_isBoosterDialogOpen && m_boosterDialog != null)
        {
            Fabric.EventManager.Instance.PostEvent("Play/UI/Button/Click");
            m_isBoosterDialogOpen = false;
            // Moves the dialog up half the canvas height, back to where EnterBooster started its
            // slide-in.
            var pos = m_boosterDialog.localPosition.y + (m_canvas.transform as RectTransform).sizeDelta.y * 0.5f;
            LeanTween.moveLocalY(m_boosterDialog.gameObject, pos, 0.5f).setEase(LeanTweenType.easeInSine).setOnComplete(() =>
            {
                Inventory.Instance.AddTutorialBoosters(boosterId);
                // The booster is always granted, but only non-Midas Touch boosters are fired at
                // once with the extra true argument.
                if (boosterId != PuzzleData.BoosterId.MidasTouch)
                {
                    LevelManager.Instance.UseBooster(boosterId, true);
                }
                m_fsm.ProcessEvent(Events.AnimationComplete);
            });
        }
    }

    public void OnClickPrismaticButton()
    {
        OnClickBoosterButton(PuzzleData.BoosterId.Prismatic);
    }

    public void OnClickGoldenHammerButton()
    {
        OnClickBoosterButton(PuzzleData.BoosterId.GoldenHammer);
    }

    public void OnClickMidasTouchButton()
    {
        OnClickBoosterButton(PuzzleData.BoosterId.MidasTouch);
    }
    
    private void Update()
    {
        // Per-frame driver: Idle's transition conditions and UpdateInfoAndTouch run from here.
        m_fsm.Update();
    }

    #endregion
}
