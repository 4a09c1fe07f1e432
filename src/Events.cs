/*
 * Plain data classes used as event payloads, such as those ColumnBank sends through
 * EventManager.SendEvent. Most carry public fields that the sender fills in, while a few fix their
 * values in a constructor and expose them read-only.
 */
using UnityEngine;
using Server;

#region Column Bank

public class TestColumnBankBreakEvent
{
    public int column;
}

public class TestColumnBankCollectEvent
{
    public int column;
    public int score;
}

#endregion // Column Bank

public class LevelEndEvent
{
    /// <summary>
    /// Defaults to false, so a sender must set it to report a completed level.
    /// </summary>
    public bool m_complete = false;
}

#region Level Lives

public class LivesUpdatedEvent
{
    public int      m_count;
    public int      m_delta;
}

#endregion // Level Lives

public class AllStarsUpdatedEvent
{
    public int m_count = 0;
}

public class BoosterCountUpdatedEvent
{
    public PuzzleData.BoosterId m_boosterId;
    public int m_count;
}

public class MapEvent
{

}

public class MapEventLevelActivated : MapEvent
{
    public int m_levelIndex;
}

public class MapEventLevelCompleted : MapEvent
{
    public int m_levelIndex;
    public int m_previousStars;

    /// <summary>
    /// Looked up from GameProgress on every read, using the level's data name. It reflects the
    /// stars stored at read time, unlike m_previousStars, which the sender sets.
    /// </summary>
    public int CurrentStars
    {
        get
        {
            return SingletonMonoBehaviour<GameProgress, SingletonPolicyDontDestroy>.Instance.GetLevelStars( SingletonMonoBehaviour<GameManager>.Instance.GetLevelDataNameByLevelIndex( m_levelIndex ) );
        }
    }
}

public class AudioEvent
{
    public AudioEvent(int id)
    {
        m_id = id;
    }

    public int Id
    {
        get
        {
            return m_id;
        }
    }

    private int m_id;
}

public class LinkCreatedEvent
{
    public LinkCreatedEvent( LinkableItem item, bool isColorLink, bool isFirstLink)
    {
        Item = item;
        IsColorLink = isColorLink;
        IsFirstLink = isFirstLink;
    }

    /// <summary>
    /// Private setters keep these values fixed after the constructor.
    /// </summary>
    public LinkableItem Item { get; private set; }
    public bool IsColorLink { get; private set; }
    public bool IsFirstLink { get; private set; }
}

public class LevelHitTheRoofEvent
{
    public int count;
}

public class LocalizationReloaded
{
    public string currentLanguage;

    public LocalizationReloaded(string currentLanguage)
    {
        this.currentLanguage = currentLanguage;
    }
}
