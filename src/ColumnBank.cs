/*
 * A board object tied to one column. When broken, it sends an event and spawns a short-lived
 * effect. When collected, it shows a score popup, fades its backing and, after both animations
 * end, adds its score as bonus. It stays on the level manager's wait list until then, and its
 * column is saved and restored through a dictionary under the Col entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColumnBank : MonoBehaviour, IDictionarySerializable
{
    [SerializeField]
    private int m_column;

    [SerializeField]
    private int m_score;

    [SerializeField]
    private string m_dataKey;

    [SerializeField]
    private GameObject m_back;

    [SerializeField]
    private GameObject m_breakEffect;

    public int Score
    {
        get
        {
            return m_score;
        }
    }

    public int Column
    {
        get
        {
            return m_column;
        }
    }

    public Dictionary<string, object> GetData()
    {
        var data = new Dictionary<string, object>();
        data.Add("Col", m_column);
        return data;
    }

    public string GetDataKey()
    {
        return m_dataKey;
    }

    public void SetData(Dictionary<string, object> data)
    {
        // The stored value must be a boxed int, since unboxing to int fails for any other numeric
        // type.
        m_column = (int)data["Col"];
    }

    float CollectAnimation(float delay)
    {
        float time = 0.5f;

        LeanTween
            .alpha(m_back, 0f, time)
            .setDelay(delay);

        // Returns only the fade length, without the delay; Collect adds the delay itself.
        return time;
    }

    public void Break()
    {
        EventManager.SendEvent<TestColumnBankBreakEvent>(new TestColumnBankBreakEvent{ column = m_column });

        //break effect
        GameObject breakEffect = Instantiate(m_breakEffect, transform.position, transform.rotation) as GameObject;
        Destroy(breakEffect, 1f);
    }

    public void SetColumn(int col)
    {
        // Changes the column only in the editor outside play mode; at runtime the call does
        // nothing.
        if (Application.isEditor && Application.isPlaying==false)
            m_column = col;
    }

    public void Collect(float delay)
    {
        EventManager.SendEvent<TestColumnBankCollectEvent>(new TestColumnBankCollectEvent{ column = m_column, score = Score });

        LevelManager.Instance.AddToWaitList(this);

        // Score effect
        {
            var chainScore = ChainScore.Instantiate(transform.position + Vector3.up * 0.5f);
            chainScore.SetValue(Score);
            float scoreTime = chainScore.Animate(delay);
            float collectTime = CollectAnimation(delay);

            // Fires once the longer animation ends: with delay 0.2, popup 0.8 and fade 0.5 it runs
            // at 1.0 seconds, and only then leaves the wait list and adds the score.
            LeanTween
                .delayedCall(
                    delay + Mathf.Max(scoreTime, collectTime),
                    () =>
                    {
                        // add score 
                        LevelManager.Instance.RemoveFromWaitList(this);
                        LevelManager.Instance.AddBonusScore(Score);
                    });
        }
    }
}
