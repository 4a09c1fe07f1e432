/*
 * Holds a social-network friend's profile and turns their avatar into a square sprite on demand.
 * LoadAvatar reads the image from ImageCache by Id when it is present. Otherwise it downloads the
 * image from AvatarUrl, stores it in the cache and builds the sprite. Either path then calls the
 * stored callback, and both coroutines are started on singleton components rather than on this
 * plain class.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SocialFriend
{
    public const int AvatarSize = 200;

    public SocialEnums.Network Provider { get; set; }
    public bool AlreadyPlaying { get; set; }
    public string Id { get; set; }
    public string SocialId { get; set; }
    public string Name { get; set; }

    private string m_avatarUrl;

    public string AvatarUrl { get { return m_avatarUrl; } set { m_avatarUrl = value; } }

    public bool IsPlayer { get; set; }

    private Sprite m_avatarSprite;

    public Sprite AvatarSprite { get { return m_avatarSprite; } }

    private Action m_onAvatarLoaded;

    public void LoadAvatar(Action onAvatarLoaded)
    {
        // Does nothing once a sprite exists or when no URL is set, so the callback is not invoked
        // in those cases.
        if (AvatarSprite == null && AvatarUrl != null)
        {
            // Kept in a field so the coroutine can reach it; a later call overwrites it.
            m_onAvatarLoaded = onAvatarLoaded;
            if (SingletonMonoBehaviour<ImageCache>.Instance.IsImageInCache(Id))
            {
                SingletonMonoBehaviour<ImageCache>.Instance.StartCoroutine(SingletonMonoBehaviour<ImageCache>.Instance.GetImageFromCache(Id, (Texture2D t) => {
                    this.CreateSprite(t);
                    if (m_onAvatarLoaded != null)
                    {
                        m_onAvatarLoaded();     // Need to fire after image is created into a sprite.
                    }
                }));
            }
            else
            {
                SingletonMonoBehaviour<SocialFriends, SingletonPolicyDontDestroy>.Instance.StartCoroutine(DoLoadAvatar());
            }
        }
    }

    private IEnumerator DoLoadAvatar()
    {
        using (WWW www = new WWW(m_avatarUrl))
        {
            yield return www;

            // On a download error nothing is cached, no sprite is made and the callback is never
            // called.
            if (String.IsNullOrEmpty(www.error))
            {
                Texture2D texture = www.textureNonReadable;

				SingletonMonoBehaviour<ImageCache>.Instance.PutImageToCache(Id, texture, www.bytes);
				CreateSprite(texture);

                if (m_onAvatarLoaded != null)
                {
                    m_onAvatarLoaded();
                }
            }
        }
    }

    /// <summary>
    /// Crops the largest centered square, so a 300x200 texture gives xPos 50, yPos 0 and size 200.
    /// </summary>
    private void CreateSprite(Texture2D t)
    {
        // Pre-crop to a square
        float xPos = (t.width > t.height ? ((float)t.width - (float)t.height) / 2f : 0f);
        float yPos = (t.width < t.height ? ((float)t.height - (float)t.width) / 2f : 0f);
        float size = Math.Min(t.width, t.height);
        m_avatarSprite = Sprite.Create(t, new Rect(xPos, yPos, size, size), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect);     // The 100f value matches the default pixel-per-unit value
    }
}
