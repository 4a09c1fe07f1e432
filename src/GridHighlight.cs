/*
 * Sizes and toggles a grid highlight overlay on a scaled HUD canvas. Start computes the height
 * above the grid's top edge in canvas reference units and applies it to the border image's
 * vertical size. Show and Hide switch the border, info panel and background dim together.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class GridHighlight : MonoBehaviour
{
    [SerializeField] Image m_borderImage;
    [SerializeField] Image m_topFillImage;
    [SerializeField] Image m_leftFillImage;
    [SerializeField] Image m_rightFillImage;
    [SerializeField] Image m_infoBack;
    [SerializeField] Image m_infoIcon;
    [SerializeField] Text m_infoTitle;
    [SerializeField] Text m_infoText;
    [SerializeField] SpriteRenderer m_backgroundDim;

    [SerializeField] float m_topIndent = 0.15f;

    [Header("Animation")]
    [SerializeField] float m_animTime = 0.35f;
    [SerializeField] LeanTweenType m_animTween = LeanTweenType.easeInOutSine;

    [Range(0, 1)]
    [SerializeField] float m_targetAlpha = 0.5f;

    /// <summary>
    /// Guards Show and Hide, so repeated calls in the same direction do nothing.
    /// </summary>
    bool m_isShown;

    void Start ()
    {
        RectTransform borderRectTransform = m_borderImage.transform as RectTransform;

        LevelGrid grid = LevelManager.Instance.Grid;
        Camera hudCamera = LevelCameras.HudCamera;
        CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

        // Taken directly above the grid origin, at the grid's full height plus m_topIndent.
        Vector3 topRightPoint = grid.transform.position + (grid.Height * grid.CellSize + m_topIndent) * Vector3.up;
        Vector3 topRightHudPoint = LevelCameras.WorldFromMainToHudPoint(topRightPoint);

        Vector3 topRightScreen = hudCamera.WorldToScreenPoint(topRightHudPoint);

        // Converts a screen pixel height into canvas reference units. For example, a reference
        // height of 1920, screen y of 540 and pixel height of 1080 give 960.
        float resolutionScale = canvasScaler.referenceResolution.y * topRightScreen.y / hudCamera.pixelHeight;

        borderRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, resolutionScale);
    }

    public void Show()
    {
        if (!m_isShown)
        {
            m_isShown = true;

            m_borderImage.gameObject.SetActive(true);
            m_infoBack.gameObject.SetActive(true);
            m_backgroundDim.gameObject.SetActive(true);
        }
    }

    public void Hide()
    {
        if (m_isShown)
        {
            m_isShown = false;

            m_borderImage.gameObject.SetActive(false);
            m_infoBack.gameObject.SetActive(false);
            m_backgroundDim.gameObject.SetActive(false);
        }
    }
}
