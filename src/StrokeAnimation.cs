/*
 * Reacts to chain events from the required ModifiedItemGroupsProcessor. Each item in a group plays
 * its stroke animation. A dropped item that completes a group spawns pooled particles and
 * long-chain text, optionally a number popup sized by chain length, and a chain sound whose
 * parameter scales with length. The number popup is skipped while an edge-to-edge bonus animation
 * is pending.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(ModifiedItemGroupsProcessor))]
public class StrokeAnimation : MonoBehaviour
{
	[Serializable]
	public class LengthScale
	{
		public int chainlLength;
		public float scale;
	}

	[SerializeField] private GameObject m_strokeNumber;
	[SerializeField] private GameObject m_strokeParticles;
	[SerializeField] private LongChainText m_longChainText;
	[SerializeField] private LengthScale[] m_chainLengthScales;

	private EdgeToEdgeBonus m_edgeToEdgeBonus;


	//----------------------------------------------------------------------------
	// LIFETIME

	private void Start()
	{
		ModifiedItemGroupsProcessor processor = GetComponent<ModifiedItemGroupsProcessor>();

		processor.OnItemInGroup += (LinkableItem item) =>
		{
			item.StrokeAnimation();
		};
		processor.OnDroppedItemInGroup += (int cellIndex, int groupLength) =>
		{
			ShowNumberAnimation(cellIndex, groupLength);
		};

		// EdgeToEdgeBonus is not a required component, so this may be null, and
		// ShowNumberAnimation checks for that.
		m_edgeToEdgeBonus = GetComponent<EdgeToEdgeBonus>();
	}


	//----------------------------------------------------------------------------
	// LOGIC

	private LengthScale GetLengthScale(int len)
	{
		// Returns the first entry whose threshold is at least len, else the last entry; the array
		// must be non-empty and sorted by ascending threshold. Example: thresholds {3, 5, 8} with
		// len 6 give the 8 entry, and len 10 gives the last.
		int result = m_chainLengthScales.Length - 1;

		for (int i = 0; i < m_chainLengthScales.Length; i++)
		{
			if (len <= m_chainLengthScales[i].chainlLength)
			{
				result = i;
				break;
			}
		}

		return m_chainLengthScales[result];
	}

	private void ShowNumberAnimation(int cellIndex, int groupLength)
	{
		// No chain feedback plays while the level is in the FallItems state.
		if (LevelManager.Instance.CurrentStateName != "FallItems")
		{
			Vector3 cellPosition = LevelManager.Instance.Grid.GetCellCenter(cellIndex);

			GameObject particles = CFX_SpawnSystem.GetNextObject(m_strokeParticles, true);
			particles.transform.position = cellPosition;
			particles.particleSystem.Play(true);
			
			ItemStateParams itemStateParams = LevelManager.Instance.Grid[cellIndex].GetCellItem<LinkableItem>().GetComponent<ItemStateParams>();
			m_longChainText.Show(groupLength, itemStateParams.BurnMiddlePosition);

			//prevent overlapping E2E text and chain text
			if (m_strokeNumber != null)
			{
				if (m_edgeToEdgeBonus == null || m_edgeToEdgeBonus.NeedShowAnimation == false)
				{
					GameObject go = CFX_SpawnSystem.GetNextObject(m_strokeNumber, true);

					go.transform.position = cellPosition;
					go.transform.rotation = Quaternion.identity;

					LengthScale lengthScale = GetLengthScale(groupLength);

					// The popup prefab must have a child named Text with a TextMesh.
					TextMesh textMesh = go.transform.FindChild("Text").GetComponent<TextMesh>();
					textMesh.characterSize = lengthScale.scale;
					textMesh.text = groupLength.ToString();

					go.GetComponent<Animation>().Play(PlayMode.StopAll);
				}
			}

			// The length is clamped to 2–20 and divided by 20, so 5 gives 0.25, and 1 or 30 give
			// 0.1 or 1.
			float scale = Mathf.Clamp((float)groupLength, 2, 20) / 20;
			Fabric.EventManager.Instance.SetParameter("Play/Game/Item/Chained", "ChainScale", scale);
			Fabric.EventManager.Instance.PostEvent("Play/Game/Item/Chained");
		}
	}
}
