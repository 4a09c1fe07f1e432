/*
 * One selectable friend row in a heart request list. SetData binds the friend and the select and
 * unselect callbacks, then starts the row selected. OnToggleChanged reports the toggle's current
 * state through whichever callback matches it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class HeartRequestItem : MonoBehaviour
{
    SocialFriend m_socialFriend;

    Action m_onSelected;
    Action m_onUnselected;

    [SerializeField] AvatarSprite m_avatarSprite;
    [SerializeField] Text m_name;
    [SerializeField] Toggle m_toggle;

    public void SetData(SocialFriend socialFriend, Action onSelected, Action onUnselected)
    {
        m_socialFriend = socialFriend;

        m_onSelected = onSelected;
        m_onUnselected = onUnselected;

        // New rows start ticked, so every friend is included by default.
        m_toggle.isOn = true;

        UpdateView();
    }

    public string GetSocialId()
    {
        return m_socialFriend.SocialId;
    }

    public bool IsSelected()
    {
        return m_toggle.isOn;
    }

    public void Select()
    {
        m_toggle.isOn = true;
    }

    public void Unselect()
    {
        m_toggle.isOn = false;
    }

    void UpdateView()
    {
        m_avatarSprite.SetSocialFriend(m_socialFriend);
        m_name.text = m_socialFriend.Name;
    }

    /// <summary>
    /// A null callback is skipped, so a row with no callbacks set does nothing.
    /// </summary>
    public void OnToggleChanged()
    {
        if(m_toggle.isOn && m_onSelected != null)
        {
            m_onSelected();
        }

        if(!m_toggle.isOn && m_onUnselected != null)
        {
            m_onUnselected();
        }
    }
}
