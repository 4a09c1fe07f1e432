/// <summary>
/// A gem's kind; None (0) is an empty slot. Prefab tables are indexed by the value. The full-hand
/// spark's Small and Advanced gems are the small and big full-hand gems.
/// </summary>
public enum DiamondType
{
	None = 0,
	White,
	FullHand,
	SmallFullHand,
	Small = SmallFullHand,
	Advanced = FullHand,
}
