/*
 * Five IIS handlers, one for each kind of Pivot request, each passing the whole HttpContext to the
 * matching static method of PivotServerTools.PivotHttpHandlers and holding no state of their own.
 * The feature receiver maps them to URL patterns in web.config, so which handler answers a request
 * is decided there.
 */
using System.Web;

namespace PeopleSearchPivot
{
    public class CxmlHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            // The response is produced entirely inside ServeCxml; nothing is written to the
            // context here.
            PivotServerTools.PivotHttpHandlers.ServeCxml(context);
        }

        /// <summary>
        /// Returning true lets ASP.NET keep one instance for many requests, which holds only while
        /// these classes keep no per-request fields.
        /// </summary>
        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
    }

    public class DzcHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            PivotServerTools.PivotHttpHandlers.ServeDzc(context);
        }

        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
    }

    public class ImageTileHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            PivotServerTools.PivotHttpHandlers.ServeImageTile(context);
        }

        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
    }

    public class DziHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            PivotServerTools.PivotHttpHandlers.ServeDzi(context);
        }

        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
    }

    public class DeepZoomImageHandler : IHttpHandler
    {
        #region IHttpHandler Members

        public void ProcessRequest(HttpContext context)
        {
            PivotServerTools.PivotHttpHandlers.ServeDeepZoomImage(context);
        }

        public bool IsReusable
        {
            get { return true; }
        }

        #endregion
    }
}
