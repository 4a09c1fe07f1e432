/*
 * Only in levels with a time limit, counts linkable items that have or lack a time bonus. It then
 * places bonuses on random free items until NumberOfTimeBonuses are active, no free item is left,
 * or TotalTimeBonuses have been spawned. m_totalBonusesSpawned persists across calls until Reset.
 */
using System;
using UnityEngine;

public class TimeBonusSpawner : MonoBehaviour
{
    private int m_totalBonusesSpawned;

    public void SpawnTimeBonuses()
    {
        LevelGrid grid = LevelManager.Instance.Grid;
        if (LevelManager.Instance.TimeLimit > 0)
        {
            int activeBonuses = 0;
            int availableItemsCount = 0;
            for (int i = 0; i < grid.Count; i++)
            {
                LinkableItem item = grid[i].GetCellItem<LinkableItem>();
                if (item != null && item.CanLink)
                {
                    //Count Active Coins and Available Items
                    if (HasTimeBonus(item))
                    {
                        activeBonuses++;
                    }
                    else
                    {
                        availableItemsCount++;
                    }
                }
            }
            // Random picks that hit unsuitable cells just retry. Each success lowers
            // availableItemsCount, so the loop ends once the free items run out. For example, 2
            // active with a target of 3 adds one bonus, unless the total cap is reached.
            while (activeBonuses < LevelManager.Instance.NumberOfTimeBonuses &&
                   availableItemsCount > 0 && m_totalBonusesSpawned < LevelManager.Instance.TotalTimeBonuses)
            {
                //Generate Coin on random available item
                int randomIndex = UnityEngine.Random.Range(0, grid.Count);
                LinkableItem candidate = grid[randomIndex].GetCellItem<LinkableItem>();
                if (candidate != null && candidate.CanLink && !HasTimeBonus(candidate))
                {
                    GenerateTimeBonus(candidate);
                    activeBonuses++;
                    availableItemsCount--;
                    m_totalBonusesSpawned++;
                }
            }
        }
    }

    public void Reset()
    {
        m_totalBonusesSpawned = 0;
    }

    void GenerateTimeBonus(LinkableItem parentItem)
    {
        GameObject tbObj = Instantiate(PuzzleData.Instance.m_timeBonusItemPrefab, parentItem.transform.position, Quaternion.identity) as GameObject;
        // Parenting lets the bonus move with its item and lets HasTimeBonus find it.
        tbObj.transform.parent = parentItem.gameObject.transform;
        TimeBonus tbItem = tbObj.GetComponent<TimeBonus>();
        tbItem.Init();

        // TimeBonus.Collect removes this subscription when the link fires.
        parentItem.OnNewLinkCreated += tbItem.Collect;
    }

    bool HasTimeBonus(LinkableItem item)
    {
        // Searches the item and all its children, including inactive-free ones that are active.
        return item.GetComponentInChildren<TimeBonus>() != null;
    }
}
