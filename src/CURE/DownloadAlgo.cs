namespace CURE
{
	/// <summary>
	/// Values are explicit, so default(DownloadAlgo) is 0, which names no member.
	/// </summary>
	public enum DownloadAlgo
	{
		Ixdalin = 6,
		ZENVAZA = 7
	}

}
