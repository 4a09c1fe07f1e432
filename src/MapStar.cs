/*
 * Shows a map star as full or empty by swapping the renderer's shared material between a copy of
 * its original material and an empty-star material. It also plays a reward effect: a particle
 * burst plus a fragment that flies to the HUD star counter and, on arrival, sends the star-added
 * event and plays a HUD effect.
 */
using UnityEngine;

public class MapStar : MonoBehaviour
{
    [SerializeField] Material m_starEmpty = null;
    [SerializeField] GameObject m_starAppearEffectPrefab = null;
    [SerializeField] GameObject m_fragment = null;
    Material m_starFull = null;

    [SerializeField] float m_fragmentOffsetZ = -0.1f;

    [SerializeField] float m_fragmentScale = 0.5f;

    void Awake()
    {
        // Reading renderer.material makes a per-instance copy, which becomes the full-star
        // material; the star then starts empty.
        m_starFull = renderer.material;
        SetStarEmpty();
    }

    void OnDestroy()
    {
        // Releases that per-instance copy, which Unity does not free with the object.
        Destroy(m_starFull);
    }

    public void SetStarFull()
    {
        renderer.sharedMaterial = m_starFull;
    }

    public void ShowParticleEffect()
    {
        Instantiate(m_starAppearEffectPrefab, transform.position, Quaternion.identity);
        CreateFlyingEffect(1);
    }

    public void SetStarEmpty()
    {
        renderer.sharedMaterial = m_starEmpty;
    }

    private void CreateFlyingEffect(int count)
    {
        if(m_fragment != null)
        {
            for(int i = 0; i < count; ++i)
            {
                // Each fragment spawns at the star, is pushed along Z by m_fragmentOffsetZ, faces
                // the main camera and is scaled.
                GameObject fragment = Instantiate(m_fragment, transform.position, Quaternion.identity) as GameObject;
                if(fragment == null && i == 0)
                {
                    break;
                }
                fragment.SetActive(true);
                fragment.transform.position = transform.position + Vector3.forward * m_fragmentOffsetZ;
                fragment.transform.LookAt(LevelCameras.MainCamera.transform);
                fragment.transform.localScale = Vector3.one * m_fragmentScale;

                // Converts the HUD star counter's position into main-camera world space, which is
                // the flight target.
                Vector3 position = LevelCameras.WorldFromPopupsToMainPoint(PopupManager.Instance.HudTop.GetStarsCounterPosition());
                float effectTime = 0.25f;
                // Later fragments start 0.05 s apart.
                float delay = 0.05f * i;
                if(i == 1)
                {
                    fragment.GetComponent<FlyingHeart>().PlayEffectOnTarget(position, effectTime * 0.5f);
                }

                // On arrival each fragment is destroyed, the star-added event is sent and the HUD
                // heart effect plays, once per fragment.
                LeanTween.move(fragment, position, effectTime).setEase(LeanTweenType.linear).setDelay(delay)
                .setOnComplete(
                    () =>
                {
                    Destroy(fragment);
                    EventManager.SendSimpleEvent(Events.StarTrackStarAdded);
                    PopupManager.Instance.HudTop.PlayEffectsHeart();
                });
            }
        }
    }
}
