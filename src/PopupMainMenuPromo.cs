/*
 * Shows an ad creative delivered for a single placement name as a main-menu popup. Image bytes
 * arrive through OnRenderableReadyData and are decoded into a texture; OnRenderableReady stores
 * that texture and marks the data ready. ShowAd then opens the popup once per delivered creative
 * and records an impression. The texture is destroyed when the popup finishes closing or when a
 * new one replaces it.
 */
using Ralriro;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PopupMainMenuPromo : PopupBase
{
    [SerializeField]
    private RawImage m_rawImage;
    [SerializeField]
    private GameObject m_bgFill;
    [SerializeField]
    private float m_referenceHeight = 2048;
    private float m_maxPadding = 0.1f;

    public static readonly string Placement = "MainMenuPopup";
    private bool m_isDataReady = false;

    public bool ShowAd()
    {
        bool result = false;
        if (m_isDataReady)
        {
            Open(null);
            ServiceAds.TrackEvent(PopupMainMenuPromo.Placement, Ralriro.Ads.EventType.Impression);
            result = true;
            // Clearing the flag makes a second ShowAd return false until new data arrives.
            m_isDataReady = false;
        }
        return result;
    }

    protected override void OnExitClosing(FSM.State state)
    {
        base.OnExitClosing(state);

        UnloadTexture();
    }

    protected override void UpdateView()
    {
        base.UpdateView();

        if (m_rawImage.texture != null)
        {
            // The fitter gets the texture's width-to-height ratio, so a 1024 by 512 image gives 2.
            m_rawImage.GetComponent<AspectRatioFitter>().aspectRatio = (float)m_rawImage.texture.width / (float)m_rawImage.texture.height;
        }
    }

    private void UnloadTexture()
    {
        if (m_rawImage.texture != null)
        {
            Destroy(m_rawImage.texture);
            m_rawImage.texture = null;
        }
    }

    public void HandleAdClick()
    {
        ServiceAds.HandleClick(Placement);
        Close();
    }

    public bool OnRenderableReady(string placement, Texture2D texture)
    {
        // Other placements and null textures are refused, leaving the current texture and the
        // ready flag unchanged.
        if (!placement.Equals(Placement) || texture == null)
        {
            return false;
        }

        UnloadTexture();
        m_rawImage.texture = texture;
        m_isDataReady = true;

        return true;
    }

    public bool OnRenderableReadyData(string placement, string contentType, ByteList ralriroData)
    {
        byte[] data = new byte[ralriroData.Count];
        ralriroData.CopyTo(data);

        if (contentType.Equals("image/png") || contentType.Equals("image/jpeg") || contentType.Equals("image/jpg"))
        {
            // LoadImage replaces the 1x1 size with the decoded image's dimensions. Other content
            // types and undecodable bytes return false.
            var texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);

            if (texture.LoadImage(data))
            {
                return OnRenderableReady(placement, texture);
            }

            return false;
        }

        return false;
    }
}
