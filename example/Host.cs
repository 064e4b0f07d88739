// Example host, the stand-in for SharePoint's web server: activates the feature, then serves the site with ASP.NET.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PeopleSearchPivot.Features.PivotJitServer;

namespace PeopleSearchPivot.Example
{
    /// <summary>
    /// Derives from MarshalByRefObject because ApplicationHost.CreateApplicationHost builds it
    /// inside the new ASP.NET application domain and hands Main only a proxy; Listen then runs in
    /// that domain, where HttpRuntime can process requests.
    /// </summary>
    public class Host : MarshalByRefObject
    {
        /// <summary>
        /// Expects the port as args[0] and the site folder as args[1]; with fewer arguments the
        /// indexing throws before anything starts.
        /// </summary>
        public static void Main(string[] args)
        {
            // Made absolute because it is both the physical directory of the ASP.NET application
            // and the folder the web.config is written to.
            string site = Path.GetFullPath(args[1]);
            // Activating the feature against a fresh web application fills that application's
            // WebConfigModifications, which the loop below turns into the site's web.config.
            SPWebApplication webApp = new SPWebApplication();
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties();
            properties.Feature = new SPFeature();
            properties.Feature.Parent = webApp;
            PivotJitServerEventReceiver receiver = new PivotJitServerEventReceiver();
            receiver.FeatureActivated(properties);

            // Mono reads handlers only from system.web/httpHandlers, without name and preCondition.
            XElement handlers = new XElement("httpHandlers");
            // Every modification is printed, but only those whose value is an add element become
            // handlers; any other element is left out of web.config.
            foreach (SPWebConfigModification modification in webApp.WebConfigModifications)
            {
                Console.WriteLine("{0}: {1}", modification.Path, modification.Value);
                XElement entry = XElement.Parse(modification.Value);
                if (entry.Name == "add")
                {
                    // Setting an attribute to null removes it.
                    entry.SetAttributeValue("name", null);
                    entry.SetAttributeValue("preCondition", null);
                    handlers.Add(entry);
                }
            }
            // Writes a web.config holding only system.web/httpHandlers, replacing any file of that
            // name in the site folder.
            new XElement("configuration", new XElement("system.web", handlers)).Save(Path.Combine(site, "web.config"));

            // Listen never returns, so Ctrl+C is the way out: the handler deactivates the feature,
            // prints how many modifications are left (zero when deactivation took back all it
            // added), and ends the process.
            Console.CancelKeyPress += delegate
            {
                receiver.FeatureDeactivating(properties);
                Console.WriteLine("{0} modifications remain", webApp.WebConfigModifications.Count);
                Environment.Exit(0);
            };
            // Loads Host into a new application domain rooted at the site folder with virtual path
            // "/"; the Host assembly must be loadable from there, as from the site's bin folder.
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", site);
            host.Listen(int.Parse(args[0]));
        }

        public void Listen(int port)
        {
            HttpListener listener = new HttpListener();
            // Only the loopback address is bound, so the server answers on this machine alone.
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            Console.WriteLine("Listening on port {0}", port);
            while (true)
            {
                // Blocks until the next request arrives; each one goes to the thread pool so a
                // slow page does not hold up accepting the next. context is declared inside the
                // loop, so every queued delegate captures its own request.
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(delegate { HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)); });
            }
        }
    }

    // Hands one listener request to ASP.NET and writes its answer back.
    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private HttpListenerContext context;

        /// <summary>
        /// ASP.NET gets the path relative to the application root and the query without its '?';
        /// the TextWriter is null because all output goes through the Send overrides below.
        /// </summary>
        public ListenerWorkerRequest(HttpListenerContext context) : base(context.Request.Url.LocalPath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), null)
        {
            this.context = context;
        }

        public override string GetUriPath()
        {
            return this.context.Request.Url.LocalPath;
        }

        /// <summary>
        /// No path info is split off, so the file path is the whole URL path, e.g.
        /// /People/dzi/1.dzi.
        /// </summary>
        public override string GetFilePath()
        {
            return this.GetUriPath();
        }

        public override string GetPathInfo()
        {
            return string.Empty;
        }

        /// <summary>
        /// Maps the URL path onto the application folder, e.g. /People.cxml to People.cxml under
        /// HttpRuntime.AppDomainAppPath.
        /// </summary>
        public override string GetFilePathTranslated()
        {
            return Path.Combine(HttpRuntime.AppDomainAppPath, this.GetUriPath().TrimStart('/'));
        }

        public override int GetLocalPort()
        {
            return this.context.Request.Url.Port;
        }

        /// <summary>
        /// Only the code is passed on; the description is dropped.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription)
        {
            this.context.Response.StatusCode = statusCode;
        }

        /// <summary>
        /// ASP.NET sends well-known headers as an index, turned back into the header name here.
        /// </summary>
        public override void SendKnownResponseHeader(int index, string value)
        {
            this.context.Response.AddHeader(HttpWorkerRequest.GetKnownResponseHeaderName(index), value);
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            this.context.Response.OutputStream.Write(data, 0, length);
        }

        /// <summary>
        /// Reads the whole file and writes only the requested range of it.
        /// </summary>
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            this.context.Response.OutputStream.Write(File.ReadAllBytes(filename), (int)offset, (int)length);
        }

        public override void EndOfRequest()
        {
            // Closing the listener response sends what is left and ends the answer for the client.
            this.context.Response.Close();
        }
    }
}
