namespace Bot
{
	public enum ItemType
	{
		Simple,
		Wind,
		Pipe,
		Stone,
		Mirror,
		Empty,
	}
}
