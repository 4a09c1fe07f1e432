/*
 * Shows the lives count: it reads the inventory once at Start, then updates from each
 * lives-updated event until the object is destroyed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class LifeCounter : MonoBehaviour
{
    Text m_text;

    void Start ()
    {
        m_text = GetComponent<Text>();

        m_text.text = Inventory.Instance.LivesCount.ToString();

        EventManager.Connect<LivesUpdatedEvent>(OnLivesCountUpdated);
    }

    void OnDestroy()
    {
        EventManager.Disconnect<LivesUpdatedEvent>(OnLivesCountUpdated);
    }

    private void OnLivesCountUpdated(LivesUpdatedEvent e)
    {
        m_text.text = e.m_count.ToString();
    }
}
