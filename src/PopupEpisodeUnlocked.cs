/*
 * Shows a newly unlocked episode from an index that UpdateModel sets before the view refreshes.
 * UpdateView maps indices 0 to 2 to title and description terms. It builds a sprite from the
 * episode's background texture and tints three images with that index's color, and closing unloads
 * the texture again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using i2.Loc;

public class PopupEpisodeUnlocked : PopupBase
{
    [SerializeField] private Text m_title;
    [SerializeField] private Text m_description;
    [SerializeField] private Image m_image;
    [SerializeField] private Image m_background;
    [SerializeField] private Image m_overlayLeft;
    [SerializeField] private Image m_overlayRight;

    [SerializeField]
    private List<Color> m_backgroundColors = new List<Color>();

    private int m_episodeIndex;

    public void UpdateModel(int episodeIndex)
    {
        m_episodeIndex = episodeIndex;
    }

    protected override void UpdateView()
    {
        base.UpdateView();
        string titleTerm = string.Empty;
        string descriptionTerm = string.Empty;

        // Any other index keeps empty terms, and these are still passed to Resolve.
        switch (m_episodeIndex)
        {
            case 0: //Barcelona
                titleTerm = "TID_TITLE_BARCELONA";
                descriptionTerm = "TID_NEW_WORLD_BARCELONA";
                break;
            case 1: //TajMahal
                titleTerm = "TID_TITLE_TAJ_MAHAL";
                descriptionTerm = "TID_NEW_WORLD_TAJ_MAHAL";
                break;
            case 2: //Eldorado
                titleTerm = "TID_TITLE_ELDORADO";
                descriptionTerm = "TID_NEW_WORLD_ELDORADO";
                break;
        }    

        m_title.text = Localizer.Instance.Resolve(titleTerm).translation;
        m_description.text = Localizer.Instance.Resolve(descriptionTerm).translation;

        var background = PuzzleData.Instance.GetBackgroundTexture(m_episodeIndex, false);
        var sprite = Sprite.Create(background, new Rect(0.0f, 0.0f, background.width, background.height), new Vector2(0.5f, 0.0f), 204.8f);
        sprite.name = background.name;
        m_image.sprite = sprite;
        // m_backgroundColors needs an entry for every episode index shown, or the indexer throws
        // ArgumentOutOfRangeException.
        m_background.color = m_backgroundColors[m_episodeIndex];
        m_overlayLeft.color = m_backgroundColors[m_episodeIndex];
        m_overlayRight.color = m_backgroundColors[m_episodeIndex];
    }

    protected override void OnEnterClosed(FSM.State state)
    {
        base.OnEnterClosed(state);
        // The texture is taken before the sprite is cleared, so the image no longer references it
        // when Resources.UnloadAsset frees it. A new sprite is made on each UpdateView.
        if (m_image.sprite != null)
        {
            Texture2D texture = m_image.sprite.texture;
            m_image.sprite = null;
            Resources.UnloadAsset(texture);
        }
    }

    public void Tweet()
    {
    }
}
