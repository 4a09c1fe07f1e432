/*
 * Looks up the GameManager tied to an A/B config id in an inspector-filled list; the first
 * matching entry wins, and an unknown id returns null.
 */
using UnityEngine;
using System.Linq;

public class ABSettings : MonoBehaviour
{
    public LevelOrderItem[] m_levelOrders;

    public GameManager LevelOrderByConfigId(string configId)
    {
        var levelOrderItem = m_levelOrders.FirstOrDefault(x => x.configId.Equals(configId));
        return levelOrderItem != null ? levelOrderItem.gameManager : null;
    }

    [System.Serializable]
    public class LevelOrderItem
    {
        public string configId;
        public GameManager gameManager;
    }
}
