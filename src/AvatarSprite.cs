/*
 * Shows a social friend's avatar on whichever Image or SpriteRenderer sits on the same GameObject,
 * while keeping the renderer's on-screen footprint. Init records the starting sprite and the
 * renderer's scaled size once. SetSocialFriend either starts an avatar load with OnAvatarLoaded as
 * its callback or calls it at once. OnAvatarLoaded and Reset both go through InitSpriteRenderer,
 * which rescales to the recorded size. Init is guarded by a flag, so a callback that arrives
 * before Awake still finds the components.
 */
using UnityEngine;
using UnityEngine.UI;

public class AvatarSprite : MonoBehaviour
{
    private SocialFriend m_socialFriend;
    private SpriteRenderer m_spriteRenderer;
    private Image m_image;
    /// <summary>
    /// When both components exist, the SpriteRenderer's sprite wins because it is read second in
    /// Init.
    /// </summary>
    private Sprite m_defaultSprite;
    /// <summary>
    /// Starting sprite bounds times the transform scale: 2x2 bounds at scale 1.5 give 3x3.
    /// </summary>
    private Vector2 m_originalSize;
    private bool m_isInited = false;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if(!m_isInited)
        {
            m_image = GetComponent<Image>();
            m_spriteRenderer = GetComponent<SpriteRenderer>();

            if(m_image != null)
            {
                m_defaultSprite = m_image.sprite;
            }

            if(m_spriteRenderer != null)
            {
                m_defaultSprite = m_spriteRenderer.sprite;

                m_originalSize.x = m_spriteRenderer.sprite.bounds.size.x * m_spriteRenderer.transform.localScale.x;
                m_originalSize.y = m_spriteRenderer.sprite.bounds.size.y * m_spriteRenderer.transform.localScale.y;
            }

            m_isInited = true;
        }
    }

    public void Reset()
    {
        if(m_image != null)
        {
            m_image.sprite = m_defaultSprite;
        }

        InitSpriteRenderer(m_defaultSprite);
    }

    public void SetPlayersAvatar()
    {
        SocialFriend friend = SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.CurrentUser();
        if(friend != null)
        {
            m_socialFriend = friend;
            SetSocialFriend( friend );
        }
    }

    public void SetSocialFriend( SocialFriend socialFriend )
    {
        m_socialFriend = socialFriend;
        // A null friend or an empty avatar URL leaves the current sprite untouched.
        if(m_socialFriend != null && !string.IsNullOrEmpty(m_socialFriend.AvatarUrl))
        {
            // An avatar that is already cached is applied at once; otherwise the load callback
            // applies it later.
            if(m_socialFriend.AvatarSprite == null)
            {
                m_socialFriend.LoadAvatar(OnAvatarLoaded);
            }
            else
            {
                OnAvatarLoaded();
            }
        }
    }

    private void OnAvatarLoaded()
    {
        Init();

        if(m_image != null)
        {
            m_image.sprite = m_socialFriend.AvatarSprite;
        }

        InitSpriteRenderer(m_socialFriend.AvatarSprite);
    }

    void InitSpriteRenderer( Sprite sprite )
    {
        if(m_spriteRenderer != null)
        {
            m_spriteRenderer.sprite = sprite;

            // Uses the larger ratio so the sprite covers at least the recorded size. For a 3x3
            // target and 2x1 bounds the ratios are 1.5 and 3, so Max gives 3 and a 6x3 result. The
            // negative X mirrors the sprite horizontally.
            float defaultX = m_originalSize.x / m_spriteRenderer.sprite.bounds.size.x;
            float defaultY = m_originalSize.y / m_spriteRenderer.sprite.bounds.size.y;

            float scaleFactor = Mathf.Max(defaultX, defaultY);
            m_spriteRenderer.transform.localScale = new Vector3(-scaleFactor, scaleFactor, 1);
        }
    }
}
