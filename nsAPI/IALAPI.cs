namespace nsNorriRix.nsAPI
{
	/// <summary>
	/// Marks the API board classes (AL1G, AL212, AL4108, AL8XG, AL8xGT). No caller reaches a
	/// board through this type, so it declares no members.
	/// </summary>
	public interface IALAPI
	{
	}
}
