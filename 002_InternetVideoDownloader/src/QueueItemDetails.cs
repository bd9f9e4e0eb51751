/*
 * Holds the state a download or conversion list row shows, and raises PropertyChanged on every
 * set. Subclasses call SetBusy, then hand a job to RunInBackground, which runs it on the thread
 * pool and posts the outcome through the captured context to Complete or Fail.
 * ConvertToDownloadFolder is the job's shared last step: it picks a free output name and drives
 * the encoder. It shares m_Encoder and m_Cancel with Cancel, so a cancel reaches both the token
 * checks and a running encode.
 */
namespace InternetVideoDownloader
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Windows.Media;
	using System.Windows.Media.Imaging;
	using MediaSuite.Core;
	using MediaSuite.Encoder;
	using MediaSuite.Encoding;

	/// <summary>
	/// What the download and convert lists show of an item, and the conversion both kinds end in.
	/// Changes and FileCompleted land on the synchronization context the item was made on.
	/// </summary>
	public abstract class QueueItemDetails : INotifyPropertyChanged
	{
		public static readonly Resolution THUMBNAIL_SIZE = new Resolution(160, 90);

		public event PropertyChangedEventHandler PropertyChanged;
		public event EventHandler FileCompleted;

		/// <summary>
		/// Captured when the item is constructed; if that thread has no context this is null, and
		/// Post then runs actions inline on whatever thread calls it.
		/// </summary>
		protected readonly SynchronizationContext m_Context = SynchronizationContext.Current;
		/// <summary>
		/// One source for the item's whole life: once cancelled it stays so, which is why Download
		/// returns early and Complete skips FileCompleted afterwards.
		/// </summary>
		protected readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
		private EncoderCMD m_Encoder;
		private bool m_IsWaiting = true;
		private bool m_IsBusy;
		private bool m_IsCompleted;
		private bool m_HasError;
		private string m_Status = "Waiting...";
		private string m_Filename;
		private string m_OutputPath;
		private ImageSource m_Thumbnail;

		public bool IsWaiting { get { return m_IsWaiting; } set { SetField(ref m_IsWaiting, value, "IsWaiting"); } }
		public bool IsBusy { get { return m_IsBusy; } protected set { SetField(ref m_IsBusy, value, "IsBusy"); } }
		public bool IsCompleted { get { return m_IsCompleted; } set { SetField(ref m_IsCompleted, value, "IsCompleted"); } }
		public bool HasError { get { return m_HasError; } protected set { SetField(ref m_HasError, value, "HasError"); } }
		public string Status { get { return m_Status; } set { SetField(ref m_Status, value, "Status"); } }
		public string Filename { get { return m_Filename; } set { SetField(ref m_Filename, value, "Filename"); } }
		public string OutputPath { get { return m_OutputPath; } set { SetField(ref m_OutputPath, value, "OutputPath"); } }
		public ImageSource Thumbnail { get { return m_Thumbnail; } protected set { SetField(ref m_Thumbnail, value, "Thumbnail"); } }

		private void SetField<T>(ref T field, T value, string name)
		{
			// There is no equality check, so listeners are notified even when the new value equals
			// the old one.
			field = value;
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		protected void Post(Action action)
		{
			if (m_Context == null)
			{
				action();
			}
			else
			{
				m_Context.Post(state => action(), null);
			}
		}

		/// <summary>
		/// Stops the work, which then removes its temporary files; no FileCompleted follows.
		/// </summary>
		public void Cancel()
		{
			// The token is cancelled first so that HTTP calls and ThrowIfCancellationRequested in
			// the job see it; the encoder is read into a local because the background thread
			// assigns it.
			m_Cancel.Cancel();
			EncoderCMD encoder = m_Encoder;
			if (encoder != null)
			{
				encoder.Cancel();
			}
			// A finished item keeps its completed status instead of showing as cancelled.
			if (IsCompleted == false)
			{
				IsWaiting = false;
				Status = "Cancelled.";
			}
		}

		protected void SetBusy(string status, ImageSource thumbnail)
		{
			IsWaiting = false;
			IsBusy = true;
			HasError = false;
			Status = status;
			Thumbnail = thumbnail;
		}

		/// <summary>
		/// Runs work off the caller's thread; its result is the finished file.
		/// </summary>
		protected void RunInBackground(Func<string> work)
		{
			Task.Run(() =>
			{
				try
				{
					string output = work();
					Post(() => Complete(output));
				}
				catch (OperationCanceledException)
				{
					// After a cancellation only IsBusy is cleared; the status stays as Cancel set
					// it.
					Post(() => IsBusy = false);
				}
				catch (Exception ex)
				{
					Logger.WriteLine(ex);
					Post(() => Fail(ex.Message));
				}
			});
		}

		private void Complete(string output)
		{
			IsBusy = false;
			// A cancel that arrives after the work finished still wins: OutputPath is not set and
			// FileCompleted is not raised.
			if (m_Cancel.IsCancellationRequested)
			{
				return;
			}
			OutputPath = output;
			Filename = Path.GetFileName(output);
			EventHandler handler = FileCompleted;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}

		protected void Fail(string error)
		{
			IsWaiting = false;
			IsBusy = false;
			HasError = true;
			Status = "Error: " + error;
			Thumbnail = InternetDownloaderDocument.ERROR_THUMBNAIL;
		}

		/// <summary>
		/// Converts input into the DownloadFolder setting's folder, named after name.
		/// </summary>
		protected string ConvertToDownloadFolder(string input, string name, EncoderCMDSettings settings)
		{
			// The setting is read on every conversion, so a folder change applies to later items;
			// the folder is created if missing.
			string folder = (string)SettingManager.GetSettingValue(InternetDownloaderDocument.DownloadFolderProperty.Setting);
			Directory.CreateDirectory(folder);
			string extension = EncoderCMD.GetExtension(settings.OutputType);
			string baseName = Path.GetFileNameWithoutExtension(name);
			string output = Path.Combine(folder, baseName + extension);
			// When the extension is ".mp4" and "clip.mp4" exists, this tries "clip (2).mp4", then
			// "clip (3).mp4", and so on until a free name is found.
			for (int i = 2; File.Exists(output); i++)
			{
				output = Path.Combine(folder, string.Format("{0} ({1}){2}", baseName, i, extension));
			}
			EncoderCMD encoder = new EncoderCMD(settings);
			int shown = -1;
			// Progress arrives as a fraction and is cut to a whole percent; for example, 0.421 and
			// 0.428 both give 42, so only the first causes a post.
			encoder.Progress = part =>
			{
				int percent = (int)(part * 100);
				if (percent != shown)
				{
					shown = percent;
					Post(() => Status = string.Format("Converting... {0}%", percent));
				}
			};
			// Stored before the cancellation check: a cancel before that check throws there, and
			// one after it reaches this encoder through Cancel.
			m_Encoder = encoder;
			m_Cancel.Token.ThrowIfCancellationRequested();
			Post(() => Thumbnail = InternetDownloaderDocument.ENCODE_THUMBNAIL);
			if (encoder.Encode(input, output) == false)
			{
				// A failed encode after a cancel is reported as a cancellation, not as an error
				// status.
				m_Cancel.Token.ThrowIfCancellationRequested();
				throw new InvalidDataException(encoder.LastError);
			}
			return output;
		}

		/// <summary>
		/// Shows the thumbnail, picture size and length of a finished video.
		/// </summary>
		public void LoadQualityInfo(VideoInfo info)
		{
			byte[] pixels = info.ThumbnailData;
			// The data must be raw 24-bit BGR at 160x90, so 160 × 90 × 3 = 43200 bytes; any other
			// length leaves the thumbnail as it was.
			if (pixels != null && pixels.Length == THUMBNAIL_SIZE.Width * THUMBNAIL_SIZE.Height * 3)
			{
				BitmapSource image = BitmapSource.Create(THUMBNAIL_SIZE.Width, THUMBNAIL_SIZE.Height, 96, 96, PixelFormats.Bgr24, null, pixels, THUMBNAIL_SIZE.Width * 3);
				// Freezing lets the bitmap be used from threads other than the one that made it.
				image.Freeze();
				Thumbnail = image;
			}
			Status = string.Format("Completed. {0}x{1}, {2:hh\\:mm\\:ss}", info.Width, info.Height, info.Duration);
		}

		/// <summary>
		/// Shows the length of a finished audio file.
		/// </summary>
		public void LoadQualityInfo(AudioInfo info)
		{
			Thumbnail = InternetDownloaderDocument.AUDIO_ONLY_THUMBNAIL;
			Status = string.Format("Completed. Audio, {0:hh\\:mm\\:ss}", info.Duration);
		}
	}
}
