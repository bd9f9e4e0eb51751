namespace InternetVideoDownloader
{
	using System.Windows;
	using MediaSuite.Core;

	/// <summary>
	/// Parses the command line and loads the license, then shows the main window.
	/// </summary>
	public partial class App : Application
	{
		private void Application_Startup(object sender, StartupEventArgs e)
		{
			CommandLineParser.Parse(e.Args);
			LoadLicenseing();
			MainWindow window = new MainWindow();
			this.MainWindow = window;
			window.Show();
		}

		/// <summary>
		/// Reloads the license, as after a purchase in the shop.
		/// </summary>
		public static void LoadLicenseing()
		{
			BlingLicensing.LoadLicense();
		}
	}
}
