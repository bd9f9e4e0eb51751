namespace InternetVideoDownloader
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Http;
	using System.Net.Http.Headers;
	using System.Text.RegularExpressions;
	using System.Threading;
	using System.Threading.Tasks;
	using MediaSuite.Core;
	using MediaSuite.Encoding;

	/// <summary>
	/// One download: the page is fetched, an HTML page gives its first media link and a media
	/// response is the media itself; it is downloaded into TempManager's folder, by HTTP ranges over
	/// DownloadThreadCount connections when the server allows them, then converted into the
	/// DownloadFolder.
	/// </summary>
	public class DownloaderDetails : QueueItemDetails
	{
		private static readonly HttpClient s_Client = new HttpClient();

		/// <summary>
		/// The first of: a video or source element's src, an og:video meta tag, a link to a media
		/// file.
		/// </summary>
		private static readonly Regex MEDIA_LINK = new Regex(
			@"<(?:video|source)\b[^>]*?\bsrc\s*=\s*[""']([^""']+)[""']" +
			@"|<meta\b[^>]*?\bproperty\s*=\s*[""']og:video(?::url|:secure_url)?[""'][^>]*?\bcontent\s*=\s*[""']([^""']+)[""']" +
			@"|<meta\b[^>]*?\bcontent\s*=\s*[""']([^""']+)[""'][^>]*?\bproperty\s*=\s*[""']og:video(?::url|:secure_url)?[""']" +
			@"|<a\b[^>]*?\bhref\s*=\s*[""']([^""']+?\.(?:mp4|m4v|webm|mkv|mov|avi|wmv|flv|mpg|mpeg|3gp|ogv|mp3|m4a|wav|flac|ogg|oga)(?:\?[^""']*)?)[""']",
			RegexOptions.IgnoreCase | RegexOptions.Singleline);

		private EncoderCMDSettings m_Settings;

		public string PageURL { get; private set; }
		public int DownloadThreadCount { get; set; }

		public DownloaderDetails()
		{
			DownloadThreadCount = 1;
		}

		/// <summary>
		/// Records the page and the output wanted; starts now when told, else waits.
		/// </summary>
		public void Parse(string url, bool startNow, EncoderCMDSettings settings)
		{
			m_Settings = settings;
			Filename = url;
			Download(url, startNow);
		}

		public void Download(string url, bool startNow)
		{
			PageURL = url;
			if (m_Cancel.IsCancellationRequested || IsBusy || IsCompleted)
			{
				return;
			}
			if (startNow == false)
			{
				IsWaiting = true;
				Status = "Waiting...";
				Thumbnail = InternetDownloaderDocument.WAITING_THUMBNAIL;
				return;
			}
			SetBusy("Downloading...", InternetDownloaderDocument.DOWNLOAD_THUMBNAIL);
			int connections = Math.Max(DownloadThreadCount, 1);
			RunInBackground(() =>
			{
				string folder = Path.Combine(TempManager.DefaultTempPath, Guid.NewGuid().ToString("N"));
				try
				{
					Directory.CreateDirectory(folder);
					string media = FetchMedia(s_Client, new Uri(url), folder, connections, m_Cancel.Token);
					Post(() => Status = "Converting...");
					return ConvertToDownloadFolder(media, Path.GetFileName(media), m_Settings);
				}
				finally
				{
					try
					{
						Directory.Delete(folder, true);
					}
					catch (IOException)
					{
					}
					catch (UnauthorizedAccessException)
					{
					}
				}
			});
		}

		/// <summary>
		/// The first media link in a page, as written there; null when it holds none.
		/// </summary>
		public static string FindMediaLink(string html)
		{
			Match match = MEDIA_LINK.Match(html);
			if (match.Success == false)
			{
				return null;
			}
			return WebUtility.HtmlDecode(match.Groups.Cast<Group>().Skip(1).First(group => group.Success).Value);
		}

		/// <summary>
		/// Downloads the media of url into folder and returns its path: an HTML page leads to its
		/// first media link, any other response is the media.
		/// </summary>
		public static string FetchMedia(HttpClient client, Uri url, string folder, int connections, CancellationToken token)
		{
			HttpResponseMessage response = Get(client, url, token);
			try
			{
				string type = response.Content.Headers.ContentType == null ? "" : response.Content.Headers.ContentType.MediaType;
				if (type == "text/html" || type == "application/xhtml+xml")
				{
					string link = FindMediaLink(response.Content.ReadAsStringAsync(token).GetAwaiter().GetResult());
					if (link == null)
					{
						throw new InvalidDataException("The page holds no media link.");
					}
					url = new Uri(url, link);
					response.Dispose();
					response = Get(client, url, token);
				}
				string path = Path.Combine(folder, MediaFileName(url, response));
				long length = response.Content.Headers.ContentLength ?? 0;
				if (connections > 1 && length > 0 && response.Headers.AcceptRanges.Contains("bytes"))
				{
					response.Dispose();
					if (DownloadRanges(client, url, path, length, connections, token))
					{
						return path;
					}
					response = Get(client, url, token);
				}
				using (Stream body = response.Content.ReadAsStreamAsync(token).GetAwaiter().GetResult())
				using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write))
				{
					body.CopyToAsync(file, token).GetAwaiter().GetResult();
				}
				return path;
			}
			finally
			{
				response.Dispose();
			}
		}

		/// <summary>
		/// The response headers of a successful GET; a failed one is disposed and throws.
		/// </summary>
		private static HttpResponseMessage Get(HttpClient client, Uri url, CancellationToken token)
		{
			HttpResponseMessage response = client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token).GetAwaiter().GetResult();
			if (response.IsSuccessStatusCode == false)
			{
				response.Dispose();
			}
			return response.EnsureSuccessStatusCode();
		}

		private static string MediaFileName(Uri url, HttpResponseMessage response)
		{
			ContentDispositionHeaderValue disposition = response.Content.Headers.ContentDisposition;
			string name = disposition != null ? (disposition.FileNameStar ?? disposition.FileName) : null;
			if (string.IsNullOrWhiteSpace(name))
			{
				name = Uri.UnescapeDataString(url.Segments.Length > 0 ? url.Segments[url.Segments.Length - 1] : "");
			}
			name = Path.GetFileName(name.Trim('"', ' ', '/'));
			foreach (char invalid in Path.GetInvalidFileNameChars())
			{
				name = name.Replace(invalid, '_');
			}
			return string.IsNullOrWhiteSpace(name) ? "media" : name;
		}

		/// <summary>
		/// Each connection fetches its own byte range into its part of the file; false when the
		/// server does not answer a range with that range.
		/// </summary>
		private static bool DownloadRanges(HttpClient client, Uri url, string path, long length, int connections, CancellationToken token)
		{
			using (FileStream file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
			{
				file.SetLength(length);
			}
			long part = (length + connections - 1) / connections;
			Task<bool>[] parts = Enumerable.Range(0, connections).Where(i => i * part < length).Select(i => Task.Run(async () =>
			{
				long start = i * part;
				long end = Math.Min(length, start + part) - 1;
				using (HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, url))
				{
					request.Headers.Range = new RangeHeaderValue(start, end);
					using (HttpResponseMessage response = await client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
					{
						if (response.StatusCode != HttpStatusCode.PartialContent)
						{
							return false;
						}
						using (Stream body = await response.Content.ReadAsStreamAsync(token))
						using (FileStream file = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
						{
							file.Position = start;
							await body.CopyToAsync(file, token);
							return file.Position == end + 1;
						}
					}
				}
			})).ToArray();
			return Task.WhenAll(parts).GetAwaiter().GetResult().All(done => done);
		}
	}
}
