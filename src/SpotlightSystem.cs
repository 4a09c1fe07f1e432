/*
 * Places the spotlight rig to suit the current grid width and forwards on, off and reset requests
 * to the left and right SpotlightManager. Positions are set at start and again on every LevelReset
 * event; the listener is removed on destroy.
 */
using UnityEngine;

public class SpotlightSystem : MonoBehaviour 
{
    [SerializeField] Transform m_spotlightLeftPivot = null;
    [SerializeField] Transform m_spotlightRightPivot = null;
    [SerializeField] SpotlightManager m_spotlightLeft = null;
    [SerializeField] SpotlightManager m_spotlightRight = null;
    [SerializeField] LevelGrid m_grid = null;

    // Use this for initialization
    void Start()
    {
        ResetSpotlightPositions();
        EventManager.Connect(Events.LevelReset, ResetSpotlightPositions);
    }

    void OnDestroy()
    {
        EventManager.Disconnect(Events.LevelReset, ResetSpotlightPositions);
    }

    public void ResetSpotlightPositions()
    {
        // Widths 7 and 6 each have their own layout, and any other width falls back to the last
        // one.
        if (m_grid.Width == 7)
        {
            transform.position = new Vector3(3.71f, -0.08f, -1f);
            m_spotlightLeftPivot.transform.localPosition = new Vector3(-4.48f, 0.24f, -0.28f);
            m_spotlightRightPivot.transform.localPosition = new Vector3(4.52f, 0.24f, -0.28f);
        }
        else if (m_grid.Width == 6)
        {
            transform.position = new Vector3(-0.32f, -0.09f, -1f);
            m_spotlightLeftPivot.transform.localPosition = new Vector3(-0.19f, 0.24f, -0.28f);
            m_spotlightRightPivot.transform.localPosition = new Vector3(7.38f, 0.24f, -0.28f);
        }
        else
        {
            transform.position = new Vector3(2.71f, -0.07f, -1f);
            m_spotlightLeftPivot.transform.localPosition = new Vector3(-3.28f, 0.24f, -0.28f);
            m_spotlightRightPivot.transform.localPosition = new Vector3(3.25f, 0.24f, -0.28f);
        }
    }

    public void ResetLightSystem()
    {
        // This resets materials, angles and scales but not positions; ResetSpotlightPositions
        // handles those.
        m_spotlightLeft.ResetSpotlight();
        m_spotlightRight.ResetSpotlight();
    }
    public void LightsOn(float time = 1)
    {
        // A light counts as shown only once its turn-on rotation tween has completed, so a light
        // still turning on is started again.
        if(!m_spotlightLeft.IsLightShown())
        {
            m_spotlightLeft.LightOn(time);
        }
        if(!m_spotlightRight.IsLightShown())
        {
            m_spotlightRight.LightOn(time);
        }
    }

    public void LightsOff(float time = 1)
    {
        // There is no shown check here, so both lights always cancel their tweens and restart the
        // turn-off.
        m_spotlightLeft.LightOff(time);
        m_spotlightRight.LightOff(time);
    }
}
