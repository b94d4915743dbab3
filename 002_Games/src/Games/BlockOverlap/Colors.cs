namespace Games.BlockOverlap
{
	/// <summary>
	/// The colour variant of a unit, the second index of BlockUnit's colour table: the full hue, or
	/// the same hue at 60% alpha for a tapped or overlapping unit.
	/// </summary>
	public enum Colors
	{
		FULL,
		ADD
	}
}
