/*
 * Declares the callback type used to report download progress as a percentage.
 */
namespace VeltaDex.USB
{
    public delegate void DownloadProgressDelegate(int percent);
}
