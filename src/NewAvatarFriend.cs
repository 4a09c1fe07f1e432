/*
 * Places a friend's avatar at one of three slots of a selectable map level and can bind a social
 * friend to its sprite. Both SetData overloads store the level index and slot first, because
 * MoveToLevel reads those fields to place and turn the object.
 */
using UnityEngine;

public class NewAvatarFriend : MonoBehaviour
{
    #region Members

    [SerializeField]
    private AvatarSprite m_avatarSprite = null;

    private SocialFriend m_socialFriend = null;

    private int                 m_mapPosition   = 0;
    private AvatarPosition      m_avatarPosition;

    #endregion

    #region Properties

    public SocialFriend SocialFriend { get { return m_socialFriend; } }

    #endregion

    #region Class

    public enum AvatarPosition
    {
        Front,
        Middle,
        Back
    }

    #endregion

    private void MoveToLevel()
    {   
        // Keeps the index inside the level list, e.g. 14 with 10 levels gives 9, and -2 gives 0.
        int currentLevel = Mathf.Clamp(m_mapPosition, 0,
            MapManager.Instance.SelectableLevels.Count - 1);
        
        // The enum value indexes the level's slot transforms: Front 0, Middle 1, Back 2.
        Transform avatarTransform =
            MapManager.Instance.SelectableLevels[currentLevel].FriendAvatarTransforms[(int)m_avatarPosition];

        gameObject.transform.position = avatarTransform.position;
        // Tilts the avatar to 300 degrees on X and turns it 180 degrees from the slot's facing.
        gameObject.transform.rotation = Quaternion.Euler(300f, avatarTransform.rotation.eulerAngles.y + 180f, 0f);
    }

    public void SetData(SocialFriend socialFriend, int mapPosition, AvatarPosition avatarPosition)
    {
        m_mapPosition   = mapPosition;
        m_avatarPosition = avatarPosition;
        MoveToLevel();

        m_socialFriend = socialFriend;
        m_avatarSprite.SetSocialFriend(socialFriend);

    }

    /// <summary>
    /// Moves the avatar without touching the bound friend or the sprite.
    /// </summary>
    public void SetData(int mapPosition, AvatarPosition avatarPosition)
    {
        m_mapPosition    = mapPosition;
        m_avatarPosition = avatarPosition;
        MoveToLevel();
    }
}
