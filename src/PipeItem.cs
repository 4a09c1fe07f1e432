/*
 * Item whose state machine holds a single idle state with no transitions, so events forwarded to
 * it change nothing. Cell targeting comes from RedirectItem, and its saved data is always empty.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class PipeItem : RedirectItem
{
    [SerializeField]
    private GameObject m_back;

    [SerializeField]
    private FSM m_fsm = new FSM();
    
    protected override void Awake()
    {
        base.Awake();
        // Root is the only state built and nothing leads out of it, so IsIdle stays tied to that
        // one idle state.
        m_fsm.Start(BuildFSM(), gameObject);
    }

    private FSM.State BuildFSM()
    {
        var root = new FSM.State
        {
            name = StateNameIdle,
            fsm = m_fsm
        };

        return root;
    }

    public override void ProcessEvent(Events eventId)
    {
        m_fsm.ProcessEvent(eventId);
    }

    public override bool IsIdle()
    {
        return StateNameIdle.Equals(m_fsm.CurrentStateName);
    }

    void Update()
    {
        m_fsm.Update();
    }

    #region ISaveablePanel

    public override Dictionary<string, object> GetData()
    {
        return new Dictionary<string, object>();
    }

    public override void SetData(Dictionary<string, object> data)
    {
    }
    #endregion
}
