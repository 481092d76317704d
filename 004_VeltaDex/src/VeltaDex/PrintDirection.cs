namespace VeltaDex
{
	/// <summary>
	/// Whether a print (and its lamps) fires in one carriage direction or in both.
	/// </summary>
	public enum PrintDirection : int
	{
		Unidirectional = 0,
		Bidirectional = 1
	}
}
