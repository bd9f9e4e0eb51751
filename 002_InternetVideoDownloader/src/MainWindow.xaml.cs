namespace InternetVideoDownloader
{
	using System;
	using System.Windows;

	/// <summary>
	/// Hosts the document: OnDocumentLoaded once it is shown, OnDocumentClosed when it closes.
	/// </summary>
	public partial class MainWindow : Window
	{
		private bool m_Loaded;

		public MainWindow()
		{
			InitializeComponent();
		}

		private void Window_ContentRendered(object sender, EventArgs e)
		{
			if (m_Loaded == false)
			{
				m_Loaded = true;
				m_Document.OnDocumentLoaded();
			}
		}

		private void Window_Closed(object sender, EventArgs e)
		{
			m_Document.OnDocumentClosed();
		}
	}
}
