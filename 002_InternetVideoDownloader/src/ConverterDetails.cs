namespace InternetVideoDownloader
{
	using System.IO;
	using MediaSuite.Encoding;

	/// <summary>
	/// One conversion of a local file into the DownloadFolder.
	/// </summary>
	public class ConverterDetails : QueueItemDetails
	{
		/// <summary>
		/// Starts at once; an empty or missing path ends in an error that says so.
		/// </summary>
		public void Convert(string path, EncoderCMDSettings settings)
		{
			Filename = string.IsNullOrEmpty(path) ? "" : Path.GetFileName(path);
			if (string.IsNullOrEmpty(path))
			{
				Fail("No file to convert was chosen.");
				return;
			}
			if (File.Exists(path) == false)
			{
				Fail("The file to convert does not exist: " + path);
				return;
			}
			SetBusy("Converting...", InternetDownloaderDocument.ENCODE_THUMBNAIL);
			RunInBackground(() => ConvertToDownloadFolder(path, Path.GetFileName(path), settings));
		}
	}
}
