/*
 * Runs DownloaderDetails.FetchMedia and FindMediaLink against a small HTTP server on the loopback
 * address, then checks the saved bytes, the file name and how many range requests arrived.
 * VideoSite picks a free port and answers each request on the thread pool. It counts ranged
 * requests with an interlocked counter, so parallel connections can be tallied. xUnit builds a new
 * DownloaderTests for each test, so every test gets its own site, client and temporary folder, and
 * Dispose stops the site and deletes the folder with its contents.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using InternetVideoDownloader;
using Xunit;

namespace MediaSuite.Tests
{
    /// <summary>
    /// A video site on 127.0.0.1: a page linking its media, the media with and without range
    /// support, and a missing page.
    /// </summary>
    public sealed class VideoSite : IDisposable
    {
        /// <summary>
        /// Filled from a fixed seed, so every run serves the same bytes; 100003 does not divide by
        /// four.
        /// </summary>
        public readonly byte[] Media = new byte[100003];
        public readonly string Root;
        /// <summary>
        /// Raised with Interlocked from answers running at the same time, and only for requests to
        /// /media/clip.mp4 that carry a Range header.
        /// </summary>
        public int RangeRequests;
        private readonly HttpListener m_listener = new HttpListener();

        public VideoSite()
        {
            new Random(7).NextBytes(this.Media);
            // Binding to port 0 lets the operating system choose a free port; the probe is stopped
            // so HttpListener can take that port, which becomes part of Root and the prefix.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            this.Root = "http://127.0.0.1:" + port + "/";
            this.m_listener.Prefixes.Add(this.Root);
            this.m_listener.Start();
            // A background thread cannot keep the test process alive on its own.
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            while (this.m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // GetContext blocks until a request arrives; after Stop in Dispose it throws
                    // HttpListenerException, which ends the loop.
                    context = this.m_listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                // Each request is answered on the thread pool, so several range connections are
                // served at once rather than one after another.
                ThreadPool.QueueUserWorkItem(state => this.Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            // AbsolutePath leaves out the query, so the page's link with ?a=1&b=2 still reaches
            // the media branch.
            string path = context.Request.Url.AbsolutePath;
            byte[] body = this.Media;
            if (path == "/watch")
            {
                response.ContentType = "text/html; charset=utf-8";
                // The first link is an ordinary page, and the media is a relative source with an
                // escaped ampersand; resolved against /watch, it is /media/clip.mp4.
                body = System.Text.Encoding.UTF8.GetBytes("<html><a href=\"/other.html\">x</a><video controls><source src=\"media/clip.mp4?a=1&amp;b=2\" type=\"video/mp4\"></video></html>");
            }
            else if (path == "/media/clip.mp4")
            {
                response.AddHeader("Accept-Ranges", "bytes");
                string range = context.Request.Headers["Range"];
                if (range != null)
                {
                    Interlocked.Increment(ref this.RangeRequests);
                    // Only a closed range "bytes=start-end" is understood; for example,
                    // "bytes=0-25000" gives start 0, end 25000 and a 25001-byte body.
                    string[] bounds = range.Substring("bytes=".Length).Split('-');
                    int start = int.Parse(bounds[0]);
                    int end = int.Parse(bounds[1]);
                    response.StatusCode = 206;
                    // The part after the slash is the full length, 100003.
                    response.AddHeader("Content-Range", "bytes " + start + "-" + end + "/" + this.Media.Length);
                    body = new byte[end - start + 1];
                    Array.Copy(this.Media, start, body, 0, body.Length);
                }
                response.ContentType = "video/mp4";
            }
            else if (path == "/plain/clip.mp4")
            {
                // This route sends no Accept-Ranges header and ignores any Range header, so the
                // whole media comes back with status 200.
                response.ContentType = "video/mp4";
            }
            else
            {
                response.StatusCode = 404;
                body = new byte[0];
            }
            response.ContentLength64 = body.Length;
            try
            {
                // Writing throws HttpListenerException once the client has gone or the listener
                // has stopped; the exception is caught so the worker returns quietly.
                response.OutputStream.Write(body, 0, body.Length);
                response.Close();
            }
            catch (HttpListenerException)
            {
            }
        }

        public void Dispose()
        {
            this.m_listener.Stop();
        }
    }

    public class DownloaderTests : IDisposable
    {
        private readonly VideoSite m_site = new VideoSite();
        private readonly HttpClient m_client = new HttpClient();
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public DownloaderTests()
        {
            Directory.CreateDirectory(this.m_folder);
        }

        public void Dispose()
        {
            this.m_site.Dispose();
            Directory.Delete(this.m_folder, true);
        }

        private string Fetch(string path, int connections)
        {
            // Builds a full Uri from a path under the site root and downloads into this test's
            // folder without cancellation, returning the saved file's path.
            return DownloaderDetails.FetchMedia(this.m_client, new Uri(this.m_site.Root + path), this.m_folder, connections, CancellationToken.None);
        }

        [Fact]
        public void APageLeadsToItsMediaWhichComesInRanges()
        {
            // The page link leads to clip.mp4, with the query dropped from the file name, and four
            // connections are expected to make exactly four range requests.
            string file = this.Fetch("watch", 4);
            Assert.Equal("clip.mp4", Path.GetFileName(file));
            Assert.Equal(this.m_site.Media, File.ReadAllBytes(file));
            Assert.Equal(4, this.m_site.RangeRequests);
        }

        [Fact]
        public void ADirectMediaUrlIsTheMediaAndOneConnectionTakesNoRanges()
        {
            // With one connection, no ranged requests are expected.
            Assert.Equal(this.m_site.Media, File.ReadAllBytes(this.Fetch("media/clip.mp4", 1)));
            Assert.Equal(0, this.m_site.RangeRequests);
        }

        [Fact]
        public void AServerWithoutRangesGivesTheWholeMediaAtOnce()
        {
            // This route advertises no ranges, so even with four connections the download must
            // come back whole.
            Assert.Equal(this.m_site.Media, File.ReadAllBytes(this.Fetch("plain/clip.mp4", 4)));
        }

        [Fact]
        public void AMissingPageFails()
        {
            // The 404 for an unknown path must surface as HttpRequestException.
            Assert.Throws<HttpRequestException>(() => this.Fetch("gone", 2));
        }

        [Fact]
        public void FindMediaLinkTakesTheFirstMediaLinkOfAnyKind()
        {
            // The meta tag comes before the video tag, so it wins. The second case needs
            // upper-case tags, single quotes and an upper-case extension with a query, found past
            // a .html link. The last case has only an image and a page link and gives null.
            Assert.Equal("https://cdn.example/v.mp4", DownloaderDetails.FindMediaLink("<meta content=\"https://cdn.example/v.mp4\" property=\"og:video:url\"><video src=\"/late.webm\">"));
            Assert.Equal("/a/song.MP3?x=1", DownloaderDetails.FindMediaLink("<a href=\"/a/page.html\">p</a><A HREF='/a/song.MP3?x=1'>s</A>"));
            Assert.Null(DownloaderDetails.FindMediaLink("<html><img src=\"x.png\"><a href=\"/next\">n</a></html>"));
        }
    }
}
