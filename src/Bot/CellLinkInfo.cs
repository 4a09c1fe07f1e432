/*
 * Holds the per-cell result of Grid.GetLinkedGroups; an index of -1 means the cell is in no group.
 */
namespace Bot
{
	public class CellLinkInfo
	{
		public bool isColorLinked;
		public bool isSymbolLinked;
		public int groupIndex = -1;
		public int cellIndex = -1;

		public void Reset()
		{
			groupIndex = (cellIndex = -1);
			isColorLinked = (isSymbolLinked = false);
		}
	}
}
