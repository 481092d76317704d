namespace VeltaDex.USB
{
	/// <summary>
	/// Called with the download progress as a percentage, presumably from 0 to 100.
	/// </summary>
	public delegate void DownloadProgressDelegate(int percent);
}
