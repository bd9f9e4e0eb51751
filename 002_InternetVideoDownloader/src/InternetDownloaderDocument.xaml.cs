/*
 * Queues internet video downloads and local file conversions, shows their progress, and gates
 * formats, qualities, thread counts and the convert tab behind license features. URLs arrive from
 * the URL box, the clipboard, the command line or a named pipe, and each becomes a
 * DownloaderDetails inserted at the head of DownloadDetails. A one-second timer starts a waiting
 * download whenever the busy count of both lists is below MaxDownloadCount. When a download or
 * conversion finishes, its output path goes into a locked queue that a background thread drains
 * one path per run, and the media info it reads is handed back to every entry with that output
 * path. Menu choices uncheck their siblings, then on a short timer are checked against the license
 * and, if downgraded, a purchase offer is shown. On close the output paths of completed entries
 * are saved as pipe-separated settings, and on the next load they are restored as completed
 * entries.
 */
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;

namespace InternetVideoDownloader
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Reflection;
	using System.Text;
	using System.Threading;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Threading;
	using MediaSuite.Core;
	using MediaSuite.Core.UI;
	using MediaSuite.Encoding;
	using MediaSuite.Encoder;

	/// <summary>
	/// Interaction logic for InternetDownloaderDocument.xaml
	/// </summary>
	public partial class InternetDownloaderDocument : DocumentControl
	{
		/// <summary>
		/// Values are used directly as m_TabSections.SelectedIndex, so each must equal the position
		/// of its tab in the tab control.
		/// </summary>
		private enum SectionTab
		{
			DownloadTab = 0,
			ConvertTab = 2,
			ShopTab = 3,
			SettingsTab = 4
		}

		/// <summary>
		/// Persisted through a setting dependency property; OnDocumentLoaded creates this folder
		/// when it does not exist yet.
		/// </summary>
		public string DownloadFolder
		{
			get { return (string)GetValue(DownloadFolderProperty.Property); }
			set { SetValue(DownloadFolderProperty.Property, value); }
		}
		/// <summary>
		/// The default is built once, when the static field is initialised: a folder named Internet
		/// Video Downloads inside the Downloads folder of the user profile.
		/// </summary>
		public static readonly SettingDependencyProperty DownloadFolderProperty		= SettingDependencyProperty.Register(SettingProperty.Register("DownloadFolder", typeof(string), Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),"Downloads"), "Internet Video Downloads")), typeof(InternetDownloaderDocument));

		/// <summary>
		/// Holds the name of an EncoderCMDOutput member as text; DownloadGoButton_Click turns it
		/// into the enum with Enum.Parse, so any value that is not a member name throws there.
		/// </summary>
		public string DownloadFormat
		{
			get { return (string)GetValue(DownloadFormatProperty.Property); }
			set { SetValue(DownloadFormatProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty DownloadFormatProperty	= SettingDependencyProperty.Register(SettingProperty.Register("DownloadFormat", typeof(string), "h264"), typeof(InternetDownloaderDocument));

		/// <summary>
		/// Kept in step with DownloadFormat through GetFormatFriendlyName, and written into the
		/// encoder settings as the "comment" metadata of each download.
		/// </summary>
		public string DownloadFormatFriendlyName
		{
			get { return (string)GetValue(DownloadFormatFriendlyNameProperty.Property); }
			set { SetValue(DownloadFormatFriendlyNameProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty DownloadFormatFriendlyNameProperty = SettingDependencyProperty.Register(SettingProperty.Register("DownloadFormatFriendlyName", typeof(string), "Computer"), typeof(InternetDownloaderDocument));

		/// <summary>
		/// One of the quality tags used by the menus; Download maps it to an output frame size.
		/// </summary>
		public string DownloadQuality
		{
			get { return (string)GetValue(DownloadQualityProperty.Property); }
			set 
			{ 
				SetValue(DownloadQualityProperty.Property, value);
			}
		}
		/// <summary>
		/// The default "480p" needs the video480p feature, so without it the constructor turns it
		/// into "360p".
		/// </summary>
		public static readonly SettingDependencyProperty DownloadQualityProperty	= SettingDependencyProperty.Register(SettingProperty.Register("DownloadQuality", typeof(string), "480p"), typeof(InternetDownloaderDocument));

		/// <summary>
		/// The Convert settings feed only ConvertGoButton_Click; they are validated the same way as
		/// the download settings.
		/// </summary>
		public string ConvertFormat
		{
			get { return (string)GetValue(ConvertFormatProperty.Property); }
			set { SetValue(ConvertFormatProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ConvertFormatProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ConvertFormat", typeof(string), "h264"), typeof(InternetDownloaderDocument));

		public string ConvertFormatFriendlyName
		{
			get { return (string)GetValue(ConvertFormatFriendlyNameProperty.Property); }
			set { SetValue(ConvertFormatFriendlyNameProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ConvertFormatFriendlyNameProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ConvertFormatFriendlyName", typeof(string), "Computer"), typeof(InternetDownloaderDocument));

		public string ConvertQuality
		{
			get { return (string)GetValue(ConvertQualityProperty.Property); }
			set { SetValue(ConvertQualityProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ConvertQualityProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ConvertQuality", typeof(string), "480p"), typeof(InternetDownloaderDocument));

		/// <summary>
		/// The Toolbar settings apply to URLs arriving through the named pipe and the command line;
		/// the video and audio formats share the single ToolbarQuality.
		/// </summary>
		public string ToolbarVideoFormat
		{
			get { return (string)GetValue(ToolbarVideoFormatProperty.Property); }
			set { SetValue(ToolbarVideoFormatProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ToolbarVideoFormatProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ToolbarVideoFormat", typeof(string), "h264"), typeof(InternetDownloaderDocument));

		public string ToolbarAudioFormat
		{
			get { return (string)GetValue(ToolbarAudioFormatProperty.Property); }
			set { SetValue(ToolbarAudioFormatProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ToolbarAudioFormatProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ToolbarAudioFormat", typeof(string), "mp3"), typeof(InternetDownloaderDocument));

		public string ToolbarVideoFormatFriendlyName
		{
			get { return (string)GetValue(ToolbarVideoFormatFriendlyNameProperty.Property); }
			set { SetValue(ToolbarVideoFormatFriendlyNameProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ToolbarVideoFormatFriendlyNameProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ToolbarVideoFormatFriendlyName", typeof(string), "Computer"), typeof(InternetDownloaderDocument));
		
		public string ToolbarAudioFormatFriendlyName
		{
			get { return (string)GetValue(ToolbarAudioFormatFriendlyNameProperty.Property); }
			set { SetValue(ToolbarAudioFormatFriendlyNameProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ToolbarAudioFormatFriendlyNameProperty	= SettingDependencyProperty.Register(SettingProperty.Register("ToolbarAudioFormatFriendlyName", typeof(string), "MP3 Audio"), typeof(InternetDownloaderDocument));

		public string ToolbarQuality
		{
			get { return (string)GetValue(ToolbarQualityProperty.Property); }
			set { SetValue(ToolbarQualityProperty.Property, value); }
		}
		public static readonly SettingDependencyProperty ToolbarQualityProperty		= SettingDependencyProperty.Register(SettingProperty.Register("ToolbarQuality", typeof(string), "480p"), typeof(InternetDownloaderDocument));
		
		/// <summary>
		/// A plain dependency property, not saved between runs; it is set by the file picker or by
		/// the convert and rip-audio buttons of either queue, and read when a conversion is
		/// started.
		/// </summary>
		public string ConvertPath
		{
			get { return (string)GetValue(ConvertPathProperty); }
			set { SetValue(ConvertPathProperty, value); }
		}
		public static readonly DependencyProperty ConvertPathProperty				= DependencyProperty.Register("ConvertPath", typeof(string), typeof(InternetDownloaderDocument));	

		/// <summary>
		/// Stored straight through SettingManager rather than a dependency property. It limits the
		/// busy entries of both lists together, because GetBusyCount counts conversions as well as
		/// downloads.
		/// </summary>
		public int MaxDownloadCount
		{
			get { return (int)SettingManager.GetSettingValue(MaxDownloadCountProperty); }
			set { SettingManager.SetSettingValue(MaxDownloadCountProperty, value); }
		}
		public static readonly SettingProperty MaxDownloadCountProperty		= SettingProperty.Register("MaxDownloadCount", typeof(int), 1);
		
		/// <summary>
		/// Copied into each DownloaderDetails when Download creates it and again when the timer
		/// starts it, so a change applies to every download that has not started yet.
		/// </summary>
		public int DownloadThreadCount
		{
			get { return (int)SettingManager.GetSettingValue(DownloadThreadCountProperty); }
			set { SettingManager.SetSettingValue(DownloadThreadCountProperty, value); }
		}
		public static readonly SettingProperty DownloadThreadCountProperty      = SettingProperty.Register("DownloadThreadCount", typeof(int), 1);

		/// <summary>
		/// Used for the encoding of downloads only; ConvertGoButton_Click gives conversions all
		/// logical processors instead.
		/// </summary>
		public int EncodeThreadCount
		{
			get { return (int)SettingManager.GetSettingValue(EncodeThreadCountProperty); }
			set { SettingManager.SetSettingValue(EncodeThreadCountProperty, value); }
		}
		public static readonly SettingProperty EncodeThreadCountProperty       = SettingProperty.Register("EncodeThreadCount", typeof(int), 1);

		/// <summary>
		/// Pipe-separated output paths of completed downloads, written by OnDocumentClosed and read
		/// by OnDocumentLoaded; an empty string means nothing to restore.
		/// </summary>
		public string DownloadedFiles
		{
			get { return (string)SettingManager.GetSettingValue(DownloadedFilesProperty); }
			set { SettingManager.SetSettingValue(DownloadedFilesProperty, value); }
		}
		public static readonly SettingProperty DownloadedFilesProperty = SettingProperty.Register("DownloadedFiles", typeof(string), "");	

		/// <summary>
		/// Same format and life cycle as DownloadedFiles, for completed conversions.
		/// </summary>
		public string ConvertedFiles
		{
			get { return (string)SettingManager.GetSettingValue(ConvertedFilesProperty); }
			set { SettingManager.SetSettingValue(ConvertedFilesProperty, value); }
		}
		public static readonly SettingProperty ConvertedFilesProperty = SettingProperty.Register("ConvertedFiles", typeof(string), "");	


		/// <summary>
		/// Newest entries come first, because Download inserts at index 0 while restored entries
		/// are appended.
		/// </summary>
		public ThreadSafeObservableCollection<DownloaderDetails> DownloadDetails
		{
			get;
			set;
		}

		/// <summary>
		/// Newest first as well; ConvertGoButton_Click inserts at index 0.
		/// </summary>
		public ThreadSafeObservableCollection<ConverterDetails> ConverterDetails
		{
			get;
			set;
		}

		/// <summary>
		/// Static images loaded from pack resources of this assembly; being static they are shared
		/// by every instance of the document. The parsing and waiting images point at the same
		/// file.
		/// </summary>
		public static readonly BitmapImage AUDIO_ONLY_THUMBNAIL	= new BitmapImage(new Uri("pack://application:,,,/InternetVideoDownloader;component/CompiledResources/Images/audioonly.png"));
		public static readonly BitmapImage PARSING_THUMBNAIL = new BitmapImage(new Uri("pack://application:,,,/InternetVideoDownloader;component/CompiledResources/Images/waiting.png"));
		public static readonly BitmapImage WAITING_THUMBNAIL = new BitmapImage(new Uri("pack://application:,,,/InternetVideoDownloader;component/CompiledResources/Images/waiting.png"));
		public static readonly BitmapImage DOWNLOAD_THUMBNAIL = new BitmapImage(new Uri("pack://application:,,,/InternetVideoDownloader;component/CompiledResources/Images/download.png"));
		public static readonly BitmapImage ENCODE_THUMBNAIL = new BitmapImage(new Uri("pack://application:,,,/InternetVideoDownloader;component/CompiledResources/Images/encoding.png"));
		public static readonly BitmapImage ERROR_THUMBNAIL = new BitmapImage(new Uri("pack://application:,,,/InternetVideoDownloader;component/CompiledResources/Images/parsing.png"));

		/// <summary>
		/// Ticks every second on the dispatcher that created it and starts at most one waiting
		/// download per tick; it is stopped in OnDocumentClosed.
		/// </summary>
		private DispatcherTimer m_DetailCheckTimer								= new DispatcherTimer();
		/// <summary>
		/// Receives text lines from other processes; PipeServer_StringMessageReceived turns them
		/// into downloads or tab changes.
		/// </summary>
		private NamedPipesServer m_PipeServer									= new NamedPipesServer();
		/// <summary>
		/// Captured while the constructor runs, so it is the dispatcher of the thread that creates
		/// the control; pipe messages are marshalled onto it with BeginInvoke.
		/// </summary>
		private Dispatcher m_UIDispatcher										= Dispatcher.CurrentDispatcher;
		private MessageWindowQueue m_MessageManager								= new MessageWindowQueue();

		/// <summary>
		/// Paths waiting for media info. Every access from enqueuers and from the worker is wrapped
		/// in lock on this same queue object.
		/// </summary>
		private Queue<string>		m_LoadInfoQueue		= new Queue<string>();
		/// <summary>
		/// Each Run handles one path; LoadInfoThread_Completed calls Run again while paths remain,
		/// so the queue is drained as a chain of runs.
		/// </summary>
		private BackgroundThread	m_LoadInfoThread	= new BackgroundThread("VideoInfoThread");

		/// <summary>
		/// Initializes a new instance of the <see cref="InternetDownloaderDocument"/> class.
		/// </summary>
		public InternetDownloaderDocument()
		{
			// Required to initialize variables
			ConverterDetails = new ThreadSafeObservableCollection<ConverterDetails>();
			// Both collections are set before InitializeComponent builds the controls, so the
			// named controls and XAML bindings created there find them already in place.
			DownloadDetails = new ThreadSafeObservableCollection<DownloaderDetails>();
			InitializeComponent();

			// With a one-second interval, a slot freed by a finished download is filled on the
			// next tick, so a waiting download may start up to about a second later.
			m_DetailCheckTimer.Interval = TimeSpan.FromMilliseconds(1000);
			m_DetailCheckTimer.Tick += new EventHandler(DetailCheckTimer_Tick);
			m_DetailCheckTimer.Start();

			// Other processes send lines of the form "video|<url>", "audio|<url>", "shop" or
			// "settings" to this pipe name.
			m_PipeServer.StringMessageReceived += new NamedPipesServer.StringMessageReceivedHandler(PipeServer_StringMessageReceived);
			m_PipeServer.PipeName = "\\\\.\\pipe\\IVDownloadURLPipe";
			m_PipeServer.Start();

			m_ShopBrowser.Navigated				+= ShopBrowser_Navigated;
			// The shop page is loaded at start with the machine id; ShopBrowser_Navigated watches
			// every page it lands on for a licence reload marker.
			m_ShopBrowser.Navigate(string.Format("http://www.mediashop.example/shop/?mid={0}&pid=100", MachineID.CurrentMachineID));

			// Set up background thread
			m_LoadInfoThread.DoWork						= new BackgroundThreadDoWork(LoadInfoThread_DoWork);
			// DoWork produces one info object per run and Completed receives that result, matches
			// it to entries and restarts the worker if paths remain.
			m_LoadInfoThread.Completed					= new BackgroundThreadCompleted(LoadInfoThread_Completed);

			// Set initial text
			m_TempFolderTextbox.Text					= TempManager.DefaultTempPath;

			// Settings is checked before shop, so when both command-line flags are set the shop
			// tab wins because it is assigned last.
			if (CommandLineParser.ShowSettings == true)
			{
				m_TabSections.SelectedIndex				= (int)SectionTab.SettingsTab;
			}

			if (CommandLineParser.ShowShop == true)
			{
				m_TabSections.SelectedIndex				= (int)SectionTab.ShopTab;
			}

			#region Check Licensing
			// Check for valid licensing
			if (MaxDownloadCount > 1 && !BlingLicensing.CurrentLicense.CheckFeature("concurrent"))
			{
				// A saved count above 1 without its licence feature is reset to 1; the setter
				// writes through SettingManager, so the reset is also stored. The same holds for
				// connections and CPU cores below.
				MaxDownloadCount						= 1;
			}

			if (DownloadThreadCount > 1 && !BlingLicensing.CurrentLicense.CheckFeature("connections"))
			{
				// Extra connections per download need the "connections" feature.
				DownloadThreadCount						= 1;
			}

			if (EncodeThreadCount > 1 && !BlingLicensing.CurrentLicense.CheckFeature("multicore"))
			{
				// More than one encoding thread needs the "multicore" feature.
				EncodeThreadCount						= 1;
			}

			// Saved choices are rechecked against the current licence at every start, so a feature
			// that is no longer licensed falls back to 360p, h264 or mp3. Each friendly name is
			// computed after its format is validated, so it describes the format actually in use.
			ToolbarQuality								= GetValidQuality(ToolbarQuality);
			DownloadQuality								= GetValidQuality(DownloadQuality);
			ConvertQuality								= GetValidQuality(ConvertQuality);
			DownloadFormat								= GetValidFormat(DownloadFormat);
			DownloadFormatFriendlyName					= GetFormatFriendlyName(DownloadFormat);
			ConvertFormat								= GetValidFormat(ConvertFormat);
			ConvertFormatFriendlyName					= GetFormatFriendlyName(ConvertFormat);
			ToolbarVideoFormat							= GetValidFormat(ToolbarVideoFormat);
			ToolbarVideoFormatFriendlyName				= GetFormatFriendlyName(ToolbarVideoFormat);
			ToolbarAudioFormat							= GetValidFormat(ToolbarAudioFormat);
			ToolbarAudioFormatFriendlyName				= GetFormatFriendlyName(ToolbarAudioFormat);
			// Ticks the menu item whose Tag matches each validated setting and unticks the rest,
			// so menus show the fallback value when one was applied above.
			CheckTaggedMenuItem(m_DownloadQualityButton.ContextMenu, DownloadQuality);
			CheckTaggedMenuItem(m_DownloadFormatButton.ContextMenu, DownloadFormat);
			CheckTaggedMenuItem(m_ConvertQualityButton.ContextMenu, ConvertQuality);
			CheckTaggedMenuItem(m_ConvertFormatButton.ContextMenu, ConvertFormat);
			CheckTaggedMenuItem(m_ToolbarQualityButton.ContextMenu, ToolbarQuality);
			CheckTaggedMenuItem(m_ToolbarVideoFormatButton.ContextMenu, ToolbarVideoFormat);
			CheckTaggedMenuItem(m_ToolbarAudioFormatButton.ContextMenu, ToolbarAudioFormat);

			// Populate Comboboxes
			for (int i = 0; i < 4; i++)
			{
				// Concurrent downloads offer 1 to 4; the selected index is the count minus 1, so a
				// stored count of 3 selects index 2.
				m_ConcurrentDownloadCombobox.Items.Add(i + 1);
			}
			m_ConcurrentDownloadCombobox.SelectedIndex	= MaxDownloadCount - 1;

			for (int i = 0; i < 8; i++)
			{
				// Connections per download offer 1 to 8, again selected as count minus 1.
				m_ConnectionsPerDownloadCombobox.Items.Add(i + 1);
			}
			m_ConnectionsPerDownloadCombobox.SelectedIndex = DownloadThreadCount - 1;

			// One entry per logical processor reported by SystemInfo, so a machine with 8 logical
			// processors offers 1 to 8 cores.
			for (int i = 0; i < SystemInfo.GetCpuNumberOfLogicalProcessors(); i++)
			{
				m_CPUCoresPerEncodeCombobox.Items.Add(i + 1);
			}
			m_CPUCoresPerEncodeCombobox.SelectedIndex	= EncodeThreadCount - 1;
			#endregion
		}

		#region Format Licensing Check
		/// <summary>
		/// Maps a format tag to the licence feature it needs, or null when the format needs none,
		/// as for "h264" and "mp3". The comparisons are case-sensitive, so "iOS" matches only with
		/// that exact casing; the tags are distinct, so at most one branch sets the result.
		/// </summary>
		private string GetFormatLicenseName(string format)
		{
			string returnValue										= null;

			#region iOS
			if (format == "iOS")
			{
				returnValue											= "iosoutput";
			}
			#endregion

			#region Android
			if (format == "android")
			{
				returnValue											= "androidoutput";
			}
			#endregion

			#region Blackberry
			if (format == "blackberry")
			{
				returnValue											= "blackberryoutput";
			}
			#endregion

			#region Xbox
			if (format == "xbox")
			{
				returnValue											= "windowsoutput";
			}
			#endregion

			#region MPEG4
			if (format == "mpeg4")
			{
				returnValue											= "mpegoutput";
			}
			#endregion

			#region DivX
			if (format == "divx")
			{
				returnValue											= "divxoutput";
			}
			#endregion

			#region WAV
			if (format == "wav")
			{
				returnValue											= "wavoutput";
			}
			#endregion

			#region M4A
			if (format == "m4a")
			{
				returnValue											= "m4aoutput";
			}
			#endregion

			#region FLAC
			if (format == "flac")
			{
				returnValue											= "flacoutput";
			}
			#endregion

			return returnValue;
		}
		/// <summary>
		/// Maps a quality tag to its licence feature; "360p", "240p" and any other value return
		/// null and so are never restricted.
		/// </summary>
		private string GetQualityLicenseName(string quality)
		{
			string returnValue										= null;

			switch (quality)
			{
				#region 480
				case "480p":
					returnValue										= "video480p";
					break;
				#endregion

				#region 720
				case "720p":
					returnValue										= "video720p";
					break;
				#endregion

				#region 1080
				case "1080p":
					returnValue										= "video1080p";
					break;
				#endregion
			}

			return returnValue;
		}
		/// <summary>
		/// A format that needs no feature is returned unchanged. Otherwise, with no licence or
		/// without the feature, audio formats fall back to mp3 and every other format to h264:
		/// "flac" without flacoutput gives "mp3", "divx" without divxoutput gives "h264".
		/// </summary>
		private string GetValidFormat(string format)
		{
			string returnValue										= format;
			string feature											= this.GetFormatLicenseName(format);

			if (feature == null)
				return format;

			// Check if feature is licensed
			// If not licensed reset to h264 for video or mp3 for audio
			if (BlingLicensing.CurrentLicense == null || !BlingLicensing.CurrentLicense.CheckFeature(feature) )
			{
				if (returnValue == "wav" || returnValue == "m4a" || returnValue == "flac")
				{
					returnValue										= "mp3";	
				}
				else
				{
					returnValue										= "h264";
				}
			}

			return returnValue;
		}
		/// <summary>
		/// "720p" without the video720p feature gives "360p", while "240p" comes back unchanged
		/// because it needs no feature.
		/// </summary>
		private string GetValidQuality(string quality)
		{
			string returnValue										= quality;
			string feature											= this.GetQualityLicenseName(quality);

			if (feature == null)
				return quality;

			// Check if feature is licensed
			// If not licensed reset to 360
			if (BlingLicensing.CurrentLicense == null || !BlingLicensing.CurrentLicense.CheckFeature(feature))
			{
				returnValue											= "360p";
			}

			return returnValue;
		}
		#endregion

		/// <summary>
		/// Runs after each page load in the shop browser and reads the page through a dynamic
		/// document object. When the page body contains "reloadlicense=" the licence is loaded
		/// again; any failure while reading the page is swallowed so page problems never reach the
		/// user.
		/// </summary>
		void ShopBrowser_Navigated(object sender, NavigationEventArgs e)
		{
			dynamic doc = this.m_ShopBrowser.Document;
			if(doc==null)return;
			try
			{
				doc.all.item(Type.Missing, 0);
				string html=doc.documentElement.outerHTML;
				if (doc.documentElement.innerHTML.Contains("reloadlicense="))
				{
					App.LoadLicenseing();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// One message may hold several lines, split on both CR and LF; a CRLF pair yields an empty
		/// string between them, which matches no prefix and is skipped. The URL is the text after
		/// the six-character prefix, so "video|abc" queues "abc". Each line is queued with its own
		/// BeginInvoke, so downloads start in line order, and the toolbar format and quality are
		/// read when the action runs on the UI thread, not when the message arrived.
		/// </summary>
		void PipeServer_StringMessageReceived(NamedPipesServer.Client client, string message)
		{
			string[] messages = message.Split(new char[] { '\r', '\n' });
			for (int i = 0; i < messages.Length; i++)
			{
				if (messages[i].StartsWith("video|"))
				{
					string url = messages[i].Substring(6);
					m_UIDispatcher.BeginInvoke((Action)(() =>
						{
							this.Download(url, (EncoderCMDOutput)Enum.Parse(typeof(EncoderCMDOutput), this.ToolbarVideoFormat), this.ToolbarVideoFormatFriendlyName, this.ToolbarQuality);
						}));
				}
				else if (messages[i].StartsWith("audio|"))
				{
					string url = messages[i].Substring(6);
					m_UIDispatcher.BeginInvoke((Action)(() =>
						{
							this.Download(url, (EncoderCMDOutput)Enum.Parse(typeof(EncoderCMDOutput), this.ToolbarAudioFormat), this.ToolbarAudioFormatFriendlyName, this.ToolbarQuality);
						}));
				}
				else if (messages[i].StartsWith("shop"))
				{
					m_UIDispatcher.BeginInvoke((Action)(() =>
						{
							this.m_TabSections.SelectedIndex = (int)SectionTab.ShopTab;
							Application.Current.MainWindow.Activate();
						}));
				}
				else if (messages[i].StartsWith("settings"))
				{
					m_UIDispatcher.BeginInvoke((Action)(() =>
					{
						this.m_TabSections.SelectedIndex = (int)SectionTab.SettingsTab;
						Application.Current.MainWindow.Activate();
					}));
				}
			}
		}

		/// <summary>
		/// Called when [document closed].
		/// </summary>
		public override void OnDocumentClosed()
		{            
			// Builds the list by appending "|" only once the list already holds a path, so
			// completed entries A and C out of A, B, C give "A|C".
			string downloadFileList									= "";
			for (int i = 0; i < DownloadDetails.Count; i++)
			{
				if (DownloadDetails[i].IsCompleted == true)
				{
					if (string.IsNullOrWhiteSpace(downloadFileList) == false)
						downloadFileList							+= "|";
					downloadFileList								+= DownloadDetails[i].OutputPath;
				}
			}
			this.DownloadedFiles = downloadFileList;

			// The same string is reused for conversions, reset to empty first so download paths do
			// not leak into ConvertedFiles.
			downloadFileList = "";
			for (int i = 0; i < this.ConverterDetails.Count; i++)
			{
				if (this.ConverterDetails[i].IsCompleted == true)
				{
					if (string.IsNullOrWhiteSpace(downloadFileList) == false)
						downloadFileList							+= "|";
					downloadFileList								+= this.ConverterDetails[i].OutputPath;
				}
			}
			this.ConvertedFiles = downloadFileList;

			// Downloads and conversions are cancelled after their paths are saved, so finished
			// entries are still recorded.
			m_DetailCheckTimer.Stop();
			// The timer is already stopped here, so no tick can start another download while the
			// entries are being cancelled.
			for (int i = 0; i < DownloadDetails.Count; i++)
			{
				DownloadDetails[i].Cancel();
			}
			for (int i = 0; i < this.ConverterDetails.Count; i++)
			{
				this.ConverterDetails[i].Cancel();
			}

			// The pipe closes after cancellation, so it is the last point where an incoming URL
			// could still be queued.
			m_PipeServer.Close();
			base.OnDocumentClosed();
		}

		#region Private functions
		/// <summary>
		/// Counts entries that are busy and not yet completed in both lists, so conversions use the
		/// same slots as downloads: with MaxDownloadCount 2, one running download plus one running
		/// conversion gives 2 and no further download starts.
		/// </summary>
		private int GetBusyCount()
		{
			int busyCount										= 0;
			for (int i = 0; i < this.DownloadDetails.Count; i++)
			{
				if (this.DownloadDetails[i].IsCompleted == false && this.DownloadDetails[i].IsBusy == true)
				{
					busyCount++;
				}
			}

			for (int i = 0; i < this.ConverterDetails.Count; i++)
			{
				if (this.ConverterDetails[i].IsCompleted == false && this.ConverterDetails[i].IsBusy == true)
				{
					busyCount++;
				}
			}

			return busyCount;
		}
		#endregion

		/// <summary>
		/// Starts at most one download per tick, the first waiting entry in list order, which is
		/// the newest since Download inserts at index 0. With MaxDownloadCount 3, one busy and
		/// three waiting, the newest waiting one starts now and another a second later. Entries
		/// with an error are skipped and never restarted.
		/// </summary>
		void DetailCheckTimer_Tick(object sender, EventArgs e)
		{
			int busyCount									= this.GetBusyCount();

			// Check queued downloads for available slot
			if (busyCount < this.MaxDownloadCount)
			{
				for (int i = 0; i < this.DownloadDetails.Count; i++)
				{
					if (this.DownloadDetails[i].IsCompleted == false && this.DownloadDetails[i].IsBusy == false && this.DownloadDetails[i].HasError == false)
					{
						// The thread count is copied again here, so a change made after the
						// download was queued still applies when it starts.
						this.DownloadDetails[i].DownloadThreadCount	= this.DownloadThreadCount;
						this.DownloadDetails[i].Download(this.DownloadDetails[i].PageURL, true);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Creates the download folder, restores the entries completed in the last session, then
		/// queues any URLs given on the command line.
		/// </summary>
		public override void OnDocumentLoaded()
		{
			base.OnDocumentLoaded();

			try
			{
				if (Directory.Exists(this.DownloadFolder) == false)
				{
					// Failure to create the folder is only logged; loading continues with the
					// restore below.
					Directory.CreateDirectory(this.DownloadFolder);
				}
			}
			catch (Exception except)
			{
				Logger.WriteLine("An exception occurred when trying to create the download folder {0}", this.DownloadFolder);
				Logger.WriteLine(except);
			}

			if (string.IsNullOrWhiteSpace(this.DownloadedFiles) == false)
			{
				// Only paths that still exist on disk are restored; each becomes a completed
				// entry, is appended to the end of the list and is queued for media info, and the
				// worker starts once after the loop.
				string[] lastDownloadedFileList							= this.DownloadedFiles.Split('|');
				for (int i = 0; i < lastDownloadedFileList.Length; i++)
				{
					if (File.Exists(lastDownloadedFileList[i]) == true)
					{
						DownloaderDetails downloadDetails				= new DownloaderDetails();
						downloadDetails.IsWaiting						= false;
						downloadDetails.OutputPath						= lastDownloadedFileList[i];
						downloadDetails.IsCompleted						= true;
						downloadDetails.Status                          = "Completed.";
						downloadDetails.Filename						= Path.GetFileName(lastDownloadedFileList[i]);
						lock (m_LoadInfoQueue) m_LoadInfoQueue.Enqueue(lastDownloadedFileList[i]);
						this.DownloadDetails.Add(downloadDetails);
					}
				}

				// The IsBusy check keeps a second Run from starting while the worker is busy; the
				// running chain will reach these paths through LoadInfoThread_Completed.
				if (m_LoadInfoThread.IsBusy == false)
				{
					m_LoadInfoThread.Run();
				}
			}

			if (string.IsNullOrWhiteSpace(this.ConvertedFiles) == false)
			{
				string[] lastDownloadedFileList							= this.ConvertedFiles.Split('|');
				for (int i = 0; i < lastDownloadedFileList.Length; i++)
				{
					if (File.Exists(lastDownloadedFileList[i]) == true)
					{
						ConverterDetails downloadDetails				= new ConverterDetails();
						downloadDetails.IsWaiting						= false;
						downloadDetails.OutputPath						= lastDownloadedFileList[i];
						downloadDetails.IsCompleted						= true;
						downloadDetails.Status                          = "Completed.";
						downloadDetails.Filename						= Path.GetFileName(lastDownloadedFileList[i]);
						lock (m_LoadInfoQueue) m_LoadInfoQueue.Enqueue(lastDownloadedFileList[i]);
						this.ConverterDetails.Add(downloadDetails);
					}
				}
				
				if (m_LoadInfoThread.IsBusy == false)
				{
					m_LoadInfoThread.Run();
				}
			}
			// Command-line URLs use the toolbar settings: ConvertUrls use the video format,
			// AudioUrls the audio format, and both use ToolbarQuality.
			for (int i = 0; i < CommandLineParser.ConvertUrls.Count; i++)
			{
				this.Download(CommandLineParser.ConvertUrls[i], (EncoderCMDOutput)Enum.Parse(typeof(EncoderCMDOutput), this.ToolbarVideoFormat), this.ToolbarVideoFormatFriendlyName, this.ToolbarQuality);
			}
			for (int i = 0; i < CommandLineParser.AudioUrls.Count; i++)
			{
				this.Download(CommandLineParser.AudioUrls[i], (EncoderCMDOutput)Enum.Parse(typeof(EncoderCMDOutput), this.ToolbarAudioFormat), this.ToolbarAudioFormatFriendlyName, this.ToolbarQuality);
			}
		}

		#region DownloaderDetails Object Events
		/// <summary>
		/// Queues the finished file for media info, shows a notice, marks the entry completed and
		/// opens its containing folder. Marking it completed stops GetBusyCount counting it, so the
		/// next tick can fill the freed slot, and lets OnDocumentClosed save its path.
		/// </summary>
		void DownloaderDetails_FileCompleted(object sender, EventArgs e)
		{
			DownloaderDetails detailSource							= sender as DownloaderDetails;
			if (detailSource == null)												return;

			lock (m_LoadInfoQueue) m_LoadInfoQueue.Enqueue(detailSource.OutputPath);
			if (m_LoadInfoThread.IsBusy == false)
			{
				m_LoadInfoThread.Run();
			}

			m_MessageManager.ShowMessage("File Downloaded.");

            detailSource.Status                          = "Completed.";
			detailSource.IsCompleted                                = true;
			string directory										= Path.GetDirectoryName(detailSource.OutputPath);
			if (Directory.Exists(directory) == true)
			{
				// The folder is opened through the shell each time a download finishes, provided
				// the folder exists.
				Process.Start(new ProcessStartInfo(directory) { UseShellExecute = true });
			}
		}
		#endregion

		void Logo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			Process.Start(new ProcessStartInfo("http://www.mediashop.example") { UseShellExecute = true });
		}

		/// <summary>
		/// If a click leaves a checkable item unchecked, it is checked again, so the current choice
		/// cannot be cleared by clicking it.
		/// </summary>
		void CheckMenuItem_Click(object sender, RoutedEventArgs e)
		{
			MenuItem menuSource										= sender as MenuItem;
			if (menuSource == null)
				return;

			if (menuSource.IsChecked == false)
			{
				menuSource.IsChecked								= true;
			}
		}

		/// <summary>
		/// Separators and other non-MenuItem entries, and items that are not checkable, are
		/// skipped. Every checkable item whose Tag equals the tag is checked and all others are
		/// unchecked; setting IsChecked to true raises that item's Checked event, so any handler on
		/// it runs again.
		/// </summary>
		void CheckTaggedMenuItem(ContextMenu parentMenu, string tag)
		{
			for (int i = 0; i < parentMenu.Items.Count; i++)
			{
				MenuItem tmpItem									= parentMenu.Items[i] as MenuItem;
				if (tmpItem == null)
					continue;

				if (tmpItem.IsCheckable == false)
					continue;

				if ((string)tmpItem.Tag == tag)
				{
					tmpItem.IsChecked								= true;
				}
				else
				{
					tmpItem.IsChecked								= false;
				}
			}
		}		

		#region Thread Job Processing
		/// <summary>
		/// Takes one path under the lock and returns a VideoInfo with thumbnail data for a video
		/// file, an AudioInfo for an audio file, or null for an empty queue, an unrecognised path
		/// or any exception. Video is tested first, so a path valid as both is treated as video.
		/// </summary>
		object LoadInfoThread_DoWork(BackgroundThread sender, object argument)
		{
			try
			{
				string filepath;
				lock (this.m_LoadInfoQueue)
				{
					if (this.m_LoadInfoQueue.Count == 0)
						return null;

					filepath										= this.m_LoadInfoQueue.Dequeue();
				}
				if (filepath == null)
					return null;

				if (VideoInfo.IsValidVideoPath(filepath) == true)
				{
					VideoInfo info									= VideoInfo.GetFromPath(filepath);
					FileDecoderSettings fileSettings				= new FileDecoderSettings(info);
					// The thumbnail is decoded directly at the size DownloaderDetails uses for
					// thumbnails.
					fileSettings.OutputVideoSize					= new Resolution((int)DownloaderDetails.THUMBNAIL_SIZE.Width, (int)DownloaderDetails.THUMBNAIL_SIZE.Height);
					Thumbnail thumb									= new Thumbnail(fileSettings);
					thumb.MaxSeconds								= 10;
					try
					{
						// A thumbnail failure is swallowed so the media info is still returned,
						// only without thumbnail data.
						info.ThumbnailData							= thumb.GenerateThumbnail();
					}
					catch
					{
					}
					return info;
				}
				else if (AudioInfo.IsValidAudioPath(filepath) == true)
				{
					AudioInfo info									= AudioInfo.GetFromPath(filepath);
					return info;
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Matches the result to entries by output path, ignoring case under the current culture,
		/// in both lists, so a file present in both gets its info in both. The canceled and error
		/// arguments are not read.
		/// </summary>
		void LoadInfoThread_Completed(object result, bool canceled, Exception error)
		{
			if (result != null)
			{
				if (result is VideoInfo)
				{
					VideoInfo info									= result as VideoInfo;
					for (int i = 0; i < this.DownloadDetails.Count; i++)
					{
						if (string.Equals(this.DownloadDetails[i].OutputPath, info.Path, StringComparison.CurrentCultureIgnoreCase) == true)
						{
							this.DownloadDetails[i].LoadQualityInfo(info);
						}
					}

					for (int i = 0; i < this.ConverterDetails.Count; i++)
					{
						if (string.Equals(this.ConverterDetails[i].OutputPath, info.Path, StringComparison.CurrentCultureIgnoreCase) == true)
						{
							this.ConverterDetails[i].LoadQualityInfo(info);
						}
					}
				}
				else if (result is AudioInfo)
				{
					AudioInfo info									= result as AudioInfo;
					for (int i = 0; i < this.DownloadDetails.Count; i++)
					{
						if (String.Equals(this.DownloadDetails[i].OutputPath, info.Path, StringComparison.CurrentCultureIgnoreCase) == true)
						{
							this.DownloadDetails[i].LoadQualityInfo(info);
						}
					}

					for (int i = 0; i < this.ConverterDetails.Count; i++)
					{
						if (string.Equals(this.ConverterDetails[i].OutputPath, info.Path, StringComparison.CurrentCultureIgnoreCase) == true)
						{
							this.ConverterDetails[i].LoadQualityInfo(info);
						}
					}
				}
			}

			// Runs again while paths remain, even after a null result, so a file that could not be
			// read does not stop the rest of the queue.
			if (this.m_LoadInfoQueue.Count > 0)
			{
				this.m_LoadInfoThread.Run();
			}
		}
		#endregion

		#region Download Processing
		/// <summary>
		/// Builds encoder settings from the given format, friendly name and quality, creates and
		/// parses the new download, and puts it at the top of the list.
		/// </summary>
		public void Download(string url, EncoderCMDOutput format, string formatFriendlyName, string quality)
		{
			m_MessageManager.ShowMessage("Added to download queue.");
			DownloaderDetails download								= new DownloaderDetails();
			download.DownloadThreadCount							= this.DownloadThreadCount;
			EncoderCMDSettings encoderSettings						= new EncoderCMDSettings();
			encoderSettings.OutputType								= format;
			encoderSettings.MetaData.Add("comment", formatFriendlyName);
			encoderSettings.ThreadCount								= this.EncodeThreadCount;
			
			// Known qualities map to 16:9 frame sizes, for example "480p" to 854 by 480; any other
			// quality leaves VideoSize at whatever EncoderCMDSettings starts with.
			switch(quality)
			{
				case "1080p":
					encoderSettings.VideoSize						= new System.Windows.Size(1920, 1080);
					break;
				case "720p":
					encoderSettings.VideoSize						= new System.Windows.Size(1280, 720);
					break;
				case "480p":
					encoderSettings.VideoSize						= new System.Windows.Size(854, 480);
					break;
				case "360p":
					encoderSettings.VideoSize						= new System.Windows.Size(640, 360);
					break;
				case "240p":
					encoderSettings.VideoSize						= new System.Windows.Size(426, 240);
					break;
			}

			// The second argument is true when a slot is free at this moment: with
			// MaxDownloadCount 1 and nothing busy it is true, with one download already running it
			// is false.
			download.Parse(url, GetBusyCount() < this.MaxDownloadCount, encoderSettings);
			download.FileCompleted									+= DownloaderDetails_FileCompleted;
			DownloadDetails.Insert(0, download);
		}
		#endregion

		#region Download Quality Menu Items
		/// <summary>
		/// Unchecks the sibling items at once, then does the licence check on a one-shot 10 ms
		/// timer, so the work runs after the current Checked event has returned. Picking "1080p"
		/// without video1080p sets DownloadQuality to "360p", ticks the 360p item and offers the
		/// 1080p feature for purchase.
		/// </summary>
		void DownloadQualityMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set											= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu									= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;
			
			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			DispatcherTimer clickTimer								= new DispatcherTimer();
			clickTimer.Interval										= TimeSpan.FromMilliseconds(10);
			clickTimer.Tick											+= new EventHandler((snd, args) =>
			{
				// Stopping the timer on its first tick makes it fire only once.
				clickTimer.Stop();

				string desired										= set.Tag as string;
				this.DownloadQuality								= GetValidQuality(desired);
				if (this.DownloadQuality != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.DownloadQuality);
					ShowQualityPurchase(desired);
				}
			});
			clickTimer.Start();
		}
		#endregion

		#region Download Format Menu Items
		/// <summary>
		/// Same deferred pattern as the quality menu; the friendly name is computed from the
		/// validated format, so a downgrade to h264 shows "Computer" rather than the name of the
		/// refused format.
		/// </summary>
		void DownloadFormatMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set									= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu							= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;

			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			DispatcherTimer clickTimer						= new DispatcherTimer();
			clickTimer.Interval								= TimeSpan.FromMilliseconds(10);
			clickTimer.Tick									+= new EventHandler((snd, args) =>
			{
				clickTimer.Stop();

				string desired								= set.Tag as string;
				this.DownloadFormat							= GetValidFormat(desired);
				this.DownloadFormatFriendlyName				= GetFormatFriendlyName(DownloadFormat);
				if (this.DownloadFormat != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.DownloadFormat);
					ShowFormatPurchase(desired);
				}
			});
			clickTimer.Start();
		}
		#endregion

		/// <summary>
		/// Unchecks every checkable MenuItem except the selected one; the selected item itself is
		/// left as it is.
		/// </summary>
		private void fakeRadioButtonMenu(MenuItem selectedItem, ContextMenu parentMenu)
		{
			for (int i = 0; i < parentMenu.Items.Count; i++)
			{
				MenuItem menu										= parentMenu.Items[i] as MenuItem;
				if (menu == null)
					continue;

				if (menu == selectedItem)
					continue;

				if (menu.IsCheckable == false)
					continue;

				menu.IsChecked										= false;
			}
		}

		#region Download URL Events
		/// <summary>
		/// Puts clipboard text into the URL box and queues it through the same path as the Go
		/// button, so the current DownloadFormat and DownloadQuality apply.
		/// </summary>
		void PasteURLButton_Click(object sender, RoutedEventArgs e)
		{
			IDataObject clipData = Clipboard.GetDataObject();
			if (clipData.GetDataPresent(System.Windows.DataFormats.Text))
			{
				string data = (string)clipData.GetData(System.Windows.DataFormats.Text);
				if (data != null)
				{
					this.m_URLTextbox.Text = data;
					this.DownloadGoButton_Click(sender, e);
				}
			}
		}
		
		/// <summary>
		/// Stores the text shown by the folder picker as the download folder; it is not checked for
		/// existence here.
		/// </summary>
		void DownloadFolderButton_FolderSelected(object sender, EventArgs e)
		{
			BrowseFolderButton folderButton							= sender as BrowseFolderButton;
			if (sender == null)
				return;

			string test												= folderButton.TextDisplay;
			this.DownloadFolder										= test;
		}

		/// <summary>
		/// The text box content is passed as typed; Enum.Parse throws if DownloadFormat is not an
		/// EncoderCMDOutput member name.
		/// </summary>
		private void DownloadGoButton_Click(object sender, RoutedEventArgs e)
		{
			Download(this.m_URLTextbox.Text, (EncoderCMDOutput)Enum.Parse(typeof(EncoderCMDOutput), this.DownloadFormat), this.DownloadFormatFriendlyName, this.DownloadQuality);
		}
		#endregion

		#region Download Queue Events
		/// <summary>
		/// The button's Tag carries the entry of its row. The entry is cancelled before removal so
		/// its work stops even though it leaves the list.
		/// </summary>
		void RemoveDownloadQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			DownloaderDetails download								= buttonSource.Tag as DownloaderDetails;
			if (download == null)
				return;

			download.Cancel();
			DownloadDetails.Remove(download);
		}		
		/// <summary>
		/// Opens the output file with its default shell application; any failure is reported in a
		/// message box.
		/// </summary>
		void PlayVideoDownloadQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			DownloaderDetails video									= buttonSource.Tag as DownloaderDetails;
			if (video == null)
				return;

			try
			{
				Process.Start(new ProcessStartInfo(video.OutputPath) { UseShellExecute = true });
			}
			catch (Exception excep)
			{
				MessageBox.Show("Failed to open the video for playback: " + excep.Message, "123 Downloader");
			}
		}
		/// <summary>
		/// Selects the file for conversion and switches to the convert tab, where
		/// TabSections_SelectionChanged runs the convert-tab licence check.
		/// </summary>
		void ConvertDownloadQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			DownloaderDetails video									= buttonSource.Tag as DownloaderDetails;
			if (video == null)
				return;

			this.ConvertPath										= video.OutputPath;
			this.m_TabSections.SelectedIndex						= (int)SectionTab.ConvertTab;
		}		
		/// <summary>
		/// Behaves exactly like ConvertDownloadQueue_Click; the output is whatever ConvertFormat is
		/// selected on the convert tab.
		/// </summary>
		void RipAudioDownloadQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			DownloaderDetails video									= buttonSource.Tag as DownloaderDetails;
			if (video == null)
				return;

			this.ConvertPath										= video.OutputPath;
			this.m_TabSections.SelectedIndex						= (int)SectionTab.ConvertTab;
		}
		/// <summary>
		/// Opens the folder that contains the output file through the shell.
		/// </summary>
		void OpenDownloadQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			DownloaderDetails video									= buttonSource.Tag as DownloaderDetails;
			if (video == null)
				return;

			try
			{
				Process.Start(new ProcessStartInfo(Path.GetDirectoryName(video.OutputPath)) { UseShellExecute = true });
			}
			catch (Exception excep)
			{
				MessageBox.Show("Failed to open the video for playback: " + excep.Message, "123 Downloader");
			}
		}
		#endregion
		#region Convert Queue Events
		/// <summary>
		/// Same as the download queue version, acting on ConverterDetails.
		/// </summary>
		void RemoveConvertQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			ConverterDetails download								= buttonSource.Tag as ConverterDetails;
			if (download == null)
				return;

			download.Cancel();
			ConverterDetails.Remove(download);
		}
		/// <summary>
		/// Opens the converted file with its default shell application.
		/// </summary>
		void PlayVideoConvertQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			ConverterDetails video									= buttonSource.Tag as ConverterDetails;
			if (video == null)
				return;

			try
			{
				Process.Start(new ProcessStartInfo(video.OutputPath) { UseShellExecute = true });
			}
			catch (Exception excep)
			{
				MessageBox.Show("Failed to open the video for playback: " + excep.Message, "123 Downloader");
			}
		}
		/// <summary>
		/// Lets a converted file be selected as the input of another conversion.
		/// </summary>
		void ConvertConvertQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			ConverterDetails video									= buttonSource.Tag as ConverterDetails;
			if (video == null)
				return;

			this.ConvertPath										= video.OutputPath;
			this.m_TabSections.SelectedIndex						= (int)SectionTab.ConvertTab;
		}
		/// <summary>
		/// Identical to ConvertConvertQueue_Click.
		/// </summary>
		void RipAudioConvertQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			ConverterDetails video									= buttonSource.Tag as ConverterDetails;
			if (video == null)
				return;

			this.ConvertPath										= video.OutputPath;
			this.m_TabSections.SelectedIndex						= (int)SectionTab.ConvertTab;
		}
		/// <summary>
		/// Opens the folder that contains the converted file.
		/// </summary>
		void OpenConvertQueue_Click(object sender, RoutedEventArgs e)
		{
			RibbonButton buttonSource								= sender as RibbonButton;
			if (buttonSource == null)
				return;

			ConverterDetails video									= buttonSource.Tag as ConverterDetails;
			if (video == null)
				return;

			try
			{
				Process.Start(new ProcessStartInfo(Path.GetDirectoryName(video.OutputPath)) { UseShellExecute = true });
			}
			catch (Exception excep)
			{
				MessageBox.Show("Failed to open the video for playback: " + excep.Message, "123 Downloader");
			}
		}
		#endregion

		/// <summary>
		/// Unknown tags, including null, keep the starting value "Computer", the same name h264
		/// gets.
		/// </summary>
		public static string GetFormatFriendlyName(string shortFormat)
		{
			string friendlyName										= "Computer";
            switch (shortFormat)
            {
                case "h264":
					friendlyName									= "Computer";
                    break;
                case "iOS":
					friendlyName									= "iOS";
                    break;
                case "android":
					friendlyName									= "Android";
                    break;
                case "blackberry":
					friendlyName									= "Blackberry";
                    break;
                case "xbox":
					friendlyName									= "Windows Mobile 8";
                    break;
                case "mpeg4":
					friendlyName									= "MPEG4";
                    break;
                case "divx":
					friendlyName									= "DivX";
                    break;
                case "mp3":
					friendlyName										= "MP3 Audio";
                    break;
                case "wav":
					friendlyName									= "WAV Audio";
                    break;
                case "m4a":
					friendlyName									= "M4A Audio";
                    break;
                case "flac":
					friendlyName									= "FLAC Audio";
                    break;
            }

            return friendlyName;
		}

		#region Convert Format Menu Items
		/// <summary>
		/// Same deferred licence pattern as the download format menu, applied to ConvertFormat and
		/// its friendly name.
		/// </summary>
		void ConvertFormatMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set									= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu							= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;

			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			DispatcherTimer clickTimer						= new DispatcherTimer();
			clickTimer.Interval								= TimeSpan.FromMilliseconds(10);
			clickTimer.Tick									+= new EventHandler((snd, args) =>
			{
				clickTimer.Stop();

				string desired								= set.Tag as string;
				this.ConvertFormat							= GetValidFormat(desired);
				this.ConvertFormatFriendlyName				= GetFormatFriendlyName(ConvertFormat);
				if (this.ConvertFormat != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.ConvertFormat);
					ShowFormatPurchase(desired);
				}
			});
			clickTimer.Start();
		}
		#endregion

		#region Convert Quality Menu Items
		/// <summary>
		/// Same deferred licence pattern as the download quality menu, applied to ConvertQuality.
		/// </summary>
		void ConvertQualityMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set									= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu							= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;

			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			DispatcherTimer clickTimer						= new DispatcherTimer();
			clickTimer.Interval								= TimeSpan.FromMilliseconds(10);
			clickTimer.Tick									+= new EventHandler((snd, args) =>
			{
				clickTimer.Stop();

				string desired								= set.Tag as string;
				this.ConvertQuality							= GetValidQuality(desired);
				if (this.ConvertQuality != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.ConvertQuality);
					ShowQualityPurchase(desired);
				}
			});
			clickTimer.Start();
		}
		#endregion

		#region Convert URL Events
		/// <summary>
		/// Starts a conversion of ConvertPath right away through Convert, without checking
		/// GetBusyCount, though while busy it still takes a slot from downloads. The encoder gets
		/// all logical processors instead of EncodeThreadCount.
		/// </summary>
		private void ConvertGoButton_Click(object sender, RoutedEventArgs e)
		{	
			m_MessageManager.ShowMessage("Added to convert queue.");
			ConverterDetails download								= new ConverterDetails();
			EncoderCMDSettings encoderSettings						= null;
			EncoderCMDOutput format									= (EncoderCMDOutput)Enum.Parse(typeof(EncoderCMDOutput), this.ConvertFormat);
			encoderSettings											= new EncoderCMDSettings();
			encoderSettings.OutputType								= format;
			encoderSettings.MetaData.Add("comment", this.ConvertFormatFriendlyName);
			encoderSettings.ThreadCount								= SystemInfo.GetCpuNumberOfLogicalProcessors();

			// Same quality to frame size mapping as Download.
			switch (this.ConvertQuality)
			{
				case "1080p":
					encoderSettings.VideoSize						= new System.Windows.Size(1920, 1080);
					break;
				case "720p":
					encoderSettings.VideoSize						= new System.Windows.Size(1280, 720);
					break;
				case "480p":
					encoderSettings.VideoSize						= new System.Windows.Size(854, 480);
					break;
				case "360p":
					encoderSettings.VideoSize						= new System.Windows.Size(640, 360);
					break;
				case "240p":
					encoderSettings.VideoSize						= new System.Windows.Size(426, 240);
					break;
			}
			// The handler is attached before Convert is called, so even a completion raised during
			// Convert reaches ConverterDetails_FileCompleted.
			download.FileCompleted									+= ConverterDetails_FileCompleted;

			download.Convert(this.ConvertPath, encoderSettings);
			this.ConverterDetails.Insert(0, download);
		}

		/// <summary>
		/// Only the first chosen file is used; an empty selection or a first file that does not
		/// exist leaves ConvertPath unchanged.
		/// </summary>
		void ConvertFilesButton_FilesOpened(object sender, OpenFilesEventArgs e)
		{
			if (e.Files.Length > 0)
			{
				if (File.Exists(e.Files[0]) == false)
					return;
				this.ConvertPath									= e.Files[0];
			}
		}
		/// <summary>
		/// Mirrors DownloaderDetails_FileCompleted for conversions: queue for info, notify, mark
		/// completed, open the folder.
		/// </summary>
		void ConverterDetails_FileCompleted(object sender, EventArgs e)
		{
			ConverterDetails detailSource							= sender as ConverterDetails;
			if (detailSource == null)												return;

			lock (m_LoadInfoQueue) m_LoadInfoQueue.Enqueue(detailSource.OutputPath);
			if (m_LoadInfoThread.IsBusy == false)
			{
				m_LoadInfoThread.Run();
			}

			m_MessageManager.ShowMessage("File Converted.");

            detailSource.Status                          = "Completed.";
			detailSource.IsCompleted                                = true;
			string directory										= Path.GetDirectoryName(detailSource.OutputPath);
			if (Directory.Exists(directory) == true)
			{
				Process.Start(new ProcessStartInfo(directory) { UseShellExecute = true });
			}

		}
		#endregion

		/// <summary>
		/// The temp folder changes only when the chosen directory exists; both the TempManager
		/// default and the text box are updated.
		/// </summary>
		void TempFolderButton_FolderSelected(object sender, EventArgs e)
		{
			BrowseFolderButton folderButton							= sender as BrowseFolderButton;
			if (sender == null)
				return;

			string test												= folderButton.TextDisplay;
			if (Directory.Exists(test))
			{
				TempManager.DefaultTempPath							= test;
				this.m_TempFolderTextbox.Text						= test;
			}
		}

		#region Toolbar Quality Menu Items
		void ToolbarQualityMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set											= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu									= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;
			
			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			// The raw tag is stored at once and then validated on the timer, so for about 10 ms
			// ToolbarQuality may hold an unlicensed value.
			this.ToolbarQuality										= (string)set.Tag;

			DispatcherTimer timer									= new DispatcherTimer();
			timer.Interval											= TimeSpan.FromMilliseconds(10);
			timer.Tick												+= new EventHandler((snd, args) =>
			{
				timer.Stop();

				string desired										= set.Tag as string;
				this.ToolbarQuality									= GetValidQuality(desired);
				if (this.ToolbarQuality != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.ToolbarQuality);
					ShowQualityPurchase(desired);
				}
			});
			timer.Start();
		}
		#endregion

		#region Toolbar Format Menu Items
		/// <summary>
		/// Same deferred licence pattern, applied to the toolbar video format and its friendly
		/// name.
		/// </summary>
		void ToolbarVideoFormatMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set								= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu						= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;
			
			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			DispatcherTimer timer						= new DispatcherTimer();
			timer.Interval								= TimeSpan.FromMilliseconds(10);
			timer.Tick									+= new EventHandler((snd, args) =>
			{
				timer.Stop();


				string desired							= set.Tag as string;
				this.ToolbarVideoFormat					= GetValidFormat(desired);
				this.ToolbarVideoFormatFriendlyName		= GetFormatFriendlyName(ToolbarVideoFormat);
				if (this.ToolbarVideoFormat != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.ToolbarVideoFormat);
					ShowFormatPurchase(desired);
				}
			});
			timer.Start();
		}

		/// <summary>
		/// Only "480p", "720p" and "1080p" reach here from the menu handlers, since other qualities
		/// need no feature and are never downgraded.
		/// </summary>
		private void ShowQualityPurchase(string quality)
		{
			string message = "";
			switch (quality)
			{
				case "480p":
					message		= "Allows you to save downloaded videos at 480 resolution.";
					break;
				case "720p":
					message		= "Allows you to save downloaded videos at 720 HD resolution.";
					break;
				case "1080p":
					message		= "Allows you to save downloaded videos in full 1080 HD.";
					break;
			}

			if (MessageBoxResult.Yes == MessageBox.Show(message, "Internet Video Downloader", MessageBoxButton.YesNo))
			{
				// On Yes, the shop browser opens a purchase page with the machine id and the
				// feature name from GetQualityLicenseName, and the shop tab is shown.
				m_ShopBrowser.Navigate(string.Format("http://www.videostore.example/?mid={0}&pid=100&feature={1}", MachineID.CurrentMachineID, this.GetQualityLicenseName(quality)));
				m_TabSections.SelectedIndex						= (int)SectionTab.ShopTab;
			}
		}

		/// <summary>
		/// Only formats that need a feature can reach here, since GetValidFormat returns any other
		/// format unchanged.
		/// </summary>
		private void ShowFormatPurchase(string format)
		{
			string message = "";
			switch (format)
			{
				case "iOS":
					message = "Allows you to save downloaded videos in a format compatible with Apple mobile devices (iPad, iPhone, modern iPods with video playback).";
					break;
				case "android":
					message = "Allows you to save downloaded videos in a format compatible with Android devices (Tablets, phones, media players).";
					break;
				case "blackberry":
					message = "Allows you to save downloaded videos in a format compatible with Blackberry devices.";
					break;
				case "xbox":
					message = "Allows you to save downloaded videos in a standard Windows Media (wmv) format.";
					break;
				case "mpeg4":
					message = "Allows you to save downloaded videos in MPEG4 format.";
					break;
				case "divx":
					message = "Allows you to save downloaded videos in DivX format.";
					break;
				case "wav":
					message = "Allows you to save just the audio portion of downloaded videos in Wav format.";
					break;
				case "m4a":
					message = "Allows you to save just the audio portion of downloaded videos in m4a format.";
					break;
				case "flac":
					message = "Allows you to save just the audio portion of downloaded videos in FLAC format.";
					break;
			}

			if (MessageBoxResult.Yes == MessageBox.Show(message, "Internet Video Downloader", MessageBoxButton.YesNo))
			{
				m_ShopBrowser.Navigate(string.Format("http://www.videostore.example/?mid={0}&pid=100&feature={1}", MachineID.CurrentMachineID, this.GetFormatLicenseName(format)));
				m_TabSections.SelectedIndex						= (int)SectionTab.ShopTab;
			}
		}
		#endregion

		#region Toolbar Audio Format Menu Items
		/// <summary>
		/// Same deferred licence pattern, applied to the toolbar audio format; an unlicensed choice
		/// falls back to mp3 or h264 as GetValidFormat decides.
		/// </summary>
		void ToolbarAudioFormatMenuItem_Checked(object sender, RoutedEventArgs e)
		{
			MenuItem set											= sender as MenuItem;
			if (set == null)
				return;

			ContextMenu parentMenu									= set.Parent as ContextMenu;
			if (parentMenu == null)
				return;
			
			// Remove other selected items
			fakeRadioButtonMenu(set, parentMenu);

			DispatcherTimer timer									= new DispatcherTimer();
			timer.Interval											= TimeSpan.FromMilliseconds(10);
			timer.Tick												+= new EventHandler((snd, args) =>
			{
				timer.Stop();
				
				string desired										= set.Tag as string;
				this.ToolbarAudioFormat								= GetValidFormat(desired);
				this.ToolbarAudioFormatFriendlyName					= GetFormatFriendlyName(ToolbarAudioFormat);
				if (this.ToolbarAudioFormat != desired)
				{
					this.CheckTaggedMenuItem(parentMenu, this.ToolbarAudioFormat);
					ShowFormatPurchase(desired);
				}
			});
			timer.Start();
		}
		#endregion

		/// <summary>
		/// The count is the index plus 1. Without "concurrent", a choice above 1 snaps back to
		/// index 0; setting SelectedIndex raises SelectionChanged again, and that nested call
		/// passes with 1 and stores it before the purchase offer is shown.
		/// </summary>
		private void ConcurrentDownloadCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selected											= this.m_ConcurrentDownloadCombobox.SelectedIndex + 1;
			// Check if they are licensed for more than one
			if (selected > 1 && BlingLicensing.CurrentLicense.CheckFeature("concurrent") == false)
			{
				this.m_ConcurrentDownloadCombobox.SelectedIndex		= 0;
				string message = "Adds the ability to download more than one video at a time.  Collectors rejoice, don’t wait for one download to finish before queuing up the next.  Get the most out of your internet connection and download multiple videos at the same time.";
				if (MessageBoxResult.Yes == MessageBox.Show(message, "Internet Video Downloader", MessageBoxButton.YesNo))
				{
					m_ShopBrowser.Navigate(string.Format("http://www.videostore.example/?mid={0}&pid=100&feature=concurrent", MachineID.CurrentMachineID));
					m_TabSections.SelectedIndex						= (int)SectionTab.ShopTab;
				}
				return;
			}

			this.MaxDownloadCount									= selected;
		}

		/// <summary>
		/// Same pattern for connections per download, gated by the "connections" feature.
		/// </summary>
		private void ConnectionsPerDownloadCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selected											= this.m_ConnectionsPerDownloadCombobox.SelectedIndex + 1;
			// Check if they are licensed for more than one
			if (selected > 1 && BlingLicensing.CurrentLicense.CheckFeature("connections") == false)
			{
				this.m_ConnectionsPerDownloadCombobox.SelectedIndex	= 0;
				string message = "Adds the ability to connect to the video server multiple times.  Most video servers limit the download speed on a single connection, use multiple connections to download videos faster.";
				if (MessageBoxResult.Yes == MessageBox.Show(message, "Internet Video Downloader", MessageBoxButton.YesNo))
				{
					m_ShopBrowser.Navigate(string.Format("http://www.videostore.example/?mid={0}&pid=100&feature=connections", MachineID.CurrentMachineID));
					m_TabSections.SelectedIndex						= (int)SectionTab.ShopTab;
				}
				return;
			}

			this.DownloadThreadCount								= selected;
		}

		/// <summary>
		/// Same pattern for encoding cores, gated by the "multicore" feature.
		/// </summary>
		private void CPUCoresPerEncodeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			int selected											= this.m_CPUCoresPerEncodeCombobox.SelectedIndex + 1;
			// Check if they are licensed for more than one
			if (selected > 1 && BlingLicensing.CurrentLicense.CheckFeature("multicore") == false)
			{
				this.m_CPUCoresPerEncodeCombobox.SelectedIndex		= 0;
				string message = "Speeds up the save process on modern PCs.  Significantly reduces the after download save time by allowing you to use more than one of your PCs processor cores when saving from web format to standard HD and mobile compatible format video.";
				if (MessageBoxResult.Yes == MessageBox.Show(message, "Internet Video Downloader", MessageBoxButton.YesNo))
				{
					m_ShopBrowser.Navigate(string.Format("http://www.videostore.example/?mid={0}&pid=100&feature=multicore", MachineID.CurrentMachineID));
					m_TabSections.SelectedIndex						= (int)SectionTab.ShopTab;
				}
				return;
			}

			this.EncodeThreadCount									= selected;
		}

		/// <summary>
		/// SelectionChanged is a routed event and also bubbles up from combo boxes inside the tabs,
		/// so only a change whose added items include the convert tab is handled. Without
		/// "converttab", Yes moves to the shop tab and No back to the download tab, each on a 10 ms
		/// timer so the switch happens after this selection change has finished.
		/// </summary>
		private void TabSections_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Contains(m_ConvertTab) == true)
			{
				if (BlingLicensing.CurrentLicense.CheckFeature("converttab") == false)
				{
					string message = "Add the ability to convert existing video or audio files.  If you have video or audio content that won’t play on your device, use this feature to convert it to a compatible format.";
					if (MessageBoxResult.Yes == MessageBox.Show(message, "Internet Video Downloader", MessageBoxButton.YesNo))
					{
						m_ShopBrowser.Navigate(string.Format("http://www.videostore.example/?mid={0}&pid=100&feature=converttab", MachineID.CurrentMachineID));

						DispatcherTimer timer							= new DispatcherTimer();
						timer.Interval									= TimeSpan.FromMilliseconds(10);
						timer.Tick										+= new EventHandler((snd, args) =>
						{
							timer.Stop();

							m_TabSections.SelectedIndex					= (int)SectionTab.ShopTab;
						});
						timer.Start();
					}
					else
					{
						DispatcherTimer timer							= new DispatcherTimer();
						timer.Interval									= TimeSpan.FromMilliseconds(10);
						timer.Tick										+= new EventHandler((snd, args) =>
						{
							timer.Stop();
							m_TabSections.SelectedIndex					= (int)SectionTab.DownloadTab;
						});
						timer.Start();
					}
				}
			}
		}
	}
}
