/// <summary>
/// Eight steps in turning order from Right, so odd values are diagonal and adding 4 modulo Count
/// gives the opposite direction; DiamondsItem and LevelGrid index tables by these values.
/// </summary>
public enum LinkDirection
{
	Right = 0,
	UpRight = 1,
	Up = 2,
	UpLeft = 3,
	Left = 4,
	DownLeft = 5,
	Down = 6,
	DownRight = 7,
	Count = 8,
}
