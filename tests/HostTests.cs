// Tests of the serving jobs through the example host, asked as the Pivot viewer asks.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Xunit;

namespace PeopleSearchPivot.Tests
{
    /// <summary>
    /// Starts the example host once for all tests of HostTests in a separate mono process and stops
    /// it afterwards.
    /// </summary>
    public class HostFixture : IDisposable
    {
        private Process host;

        public HostFixture()
        {
            // Binding to port 0 lets the OS pick a free port; the probe is stopped so the host can
            // take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("example/site/bin/Host.exe {0} example/site", port));
            // Four levels up from the test binary folder, where the relative paths
            // example/site/bin/Host.exe and example/site resolve.
            start.WorkingDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../..");
            start.UseShellExecute = false;
            // Standard output is redirected so the constructor can wait for the host's ready line.
            start.RedirectStandardOutput = true;
            this.host = Process.Start(start);
            this.Url = string.Format("http://127.0.0.1:{0}/", port);
            // Reads lines until Host prints "Listening on port ...", so no test sends a request
            // before the listener has started.
            while (!this.host.StandardOutput.ReadLine().StartsWith("Listening"))
            {
            }
        }

        public string Url { get; private set; }

        public void Dispose()
        {
            // Kill ends the process at once, so the host's Ctrl+C handler and its feature
            // deactivation do not run.
            this.host.Kill();
        }
    }

    public class HostTests : IClassFixture<HostFixture>
    {
        private WebClient client = new WebClient();

        public HostTests(HostFixture host)
        {
            // Relative paths in the tests resolve against the host's URL.
            this.client.BaseAddress = host.Url;
        }

        [Fact]
        public void WebPartPageNamesItsCollectionInTheViewer()
        {
            Assert.Contains("cxml=People.cxml", this.client.DownloadString("default.aspx"));
            Assert.Contains("cxml=Pictures.cxml", this.client.DownloadString("pictures.aspx"));
        }

        [Fact]
        public void PeopleHoldsWhomTheQueryAndMaxItemsAllowWithTheDefaultImage()
        {
            // SPPivotSettings are static and filled only while null, so once set they stay for the
            // rest of the host process; default.aspx is served here before the collection is asked
            // for.
            this.client.DownloadString("default.aspx");
            string cxml = this.client.DownloadString("People.cxml");
            // Only two people may appear in the collection.
            Assert.Equal(2, Regex.Matches(cxml, "<Item ").Count);
            Assert.Contains("Name=\"Ann Lee\"", cxml);
            // ServeCxml replaces each Img with #index, so Bob Stone, the second item, has #1.
            Assert.Contains("Name=\"Bob Stone\" Href=\"/my/bob\" Img=\"#1\"", cxml);
            Assert.Contains("<String Value=\"Analyst\" />", cxml);
            // 1.dzi loads item 1's picture, so 40 by 50 is the size of Bob Stone's picture.
            Assert.Contains("Width=\"40\" Height=\"50\"", this.client.DownloadString("People/dzi/1.dzi"));
        }

        [Fact]
        public void PicturesHoldsEachPictureWithItsFileType()
        {
            string cxml = this.client.DownloadString("Pictures.cxml");
            // Files are read sorted by name, so meadow is second and gets #1.
            Assert.Contains("<Item Name=\"meadow\" Img=\"#1\"", cxml);
            Assert.Equal(3, Regex.Matches(cxml, "<String Value=\"jpg\" />").Count);
        }

        [Fact]
        public void DzcListsEveryItemWithItsPictureSize()
        {
            string dzc = this.client.DownloadString("Pictures.dzc");
            // Sizes come from downloading each item's picture, in the same order as the CXML ids.
            Assert.Contains("\"Pictures/dzi/0.dzi\"><Size Width=\"300\" Height=\"200\"", dzc);
            Assert.Contains("\"Pictures/dzi/1.dzi\"><Size Width=\"120\" Height=\"160\"", dzc);
            Assert.Contains("\"Pictures/dzi/2.dzi\"><Size Width=\"64\" Height=\"48\"", dzc);
        }

        [Fact]
        public void TilesAreJpegsOfTheirLevelSize()
        {
            // Collection tiles are always 256 by 256; level 7 gives each item a 128-pixel cell.
            Assert.Equal(new Size(256, 256), this.DownloadJpeg("Pictures_files/7/0_0.jpg").Size);
            // Picture 0 is 300 by 200: the smallest power of two at least 300 is 512, so its top
            // level is 9; level 8 halves it to 150 by 100, which fits in one tile.
            Assert.Equal(new Size(150, 100), this.DownloadJpeg("Pictures/dzi/0_files/8/0_0.jpg").Size);
        }

        [Fact]
        public void UnknownCollectionAnswersNotFound()
        {
            // No factory is named Nobody, so MakeCollection throws HttpException 404, which
            // WebClient reports as a WebException.
            WebException error = Assert.Throws<WebException>(() => this.client.DownloadString("Nobody.cxml"));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
        }

        private Image DownloadJpeg(string path)
        {
            Image image = Image.FromStream(new MemoryStream(this.client.DownloadData(path)));
            // Checks that the bytes are JPEG, not only that they decode.
            Assert.Equal(ImageFormat.Jpeg, image.RawFormat);
            return image;
        }
    }
}
