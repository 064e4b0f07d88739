// Plain stand-in for the SharePoint server API: only what the project calls; a list is a folder of the site.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using Microsoft.SharePoint;

namespace Microsoft.SharePoint
{
    public abstract class SPFeatureReceiver
    {
        public virtual void FeatureActivated(SPFeatureReceiverProperties properties)
        {
        }

        public virtual void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
        }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeature Feature { get; set; }
    }

    public class SPFeature
    {
        public object Parent { get; set; }
    }

    public class SPContext
    {
        public static SPContext Current
        {
            // Each call builds a new context with no tie to the request; in SharePoint, Current is
            // the context of the current HTTP request and null outside one.
            get { return new SPContext(); }
        }

        public SPSite Site { get; } = new SPSite();

        public SPWeb Web => new SPWeb();
    }

    public class SPSite
    {
    }

    public class SPWeb
    {
        public string Url { get; } = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + HttpRuntime.AppDomainAppVirtualPath.TrimEnd('/');

        public Dictionary<string, SPList> Lists => Directory.GetDirectories(HttpRuntime.AppDomainAppPath).ToDictionary(folder => Path.GetFileName(folder), folder => new SPList(folder));
    }

    public class SPList
    {
        public SPList(string folder)
        {
            foreach (string file in Directory.GetFiles(folder).OrderBy(file => file))
            {
                SPListItem item = new SPListItem();
                item.Title = Path.GetFileNameWithoutExtension(file);
                item.Url = string.Format("{0}/{1}", Path.GetFileName(folder), Path.GetFileName(file));
                this.Items.Add(item);
            }
        }

        public List<SPListItem> Items { get; } = new List<SPListItem>();
    }

    public class SPListItem
    {
        public string Title { get; set; }

        public string Url { get; set; }
    }
}

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication
    {
        public Collection<SPWebConfigModification> WebConfigModifications { get; } = new Collection<SPWebConfigModification>();

        public SPFarm Farm { get; } = new SPFarm();

        /// <summary>
        /// Does nothing here; in SharePoint, Update saves the web application's changes, queued
        /// web.config modifications included, to the configuration database.
        /// </summary>
        public void Update()
        {
        }
    }

    public class SPFarm
    {
        public SPServiceCollection Services { get; } = new SPServiceCollection();
    }

    public class SPServiceCollection
    {
        public T GetValue<T>() where T : new()
        {
            return new T();
        }
    }

    public class SPWebService
    {
        /// <summary>
        /// Does nothing here; in SharePoint it writes the pending modifications into the web.config
        /// files of the farm's servers.
        /// </summary>
        public void ApplyWebConfigModifications()
        {
        }
    }

    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode
        }

        public string Path { get; set; }

        public string Name { get; set; }

        public uint Sequence { get; set; }

        public string Owner { get; set; }

        public SPWebConfigModificationType Type { get; set; }

        public string Value { get; set; }

        public override bool Equals(object obj)
        {
            SPWebConfigModification other = obj as SPWebConfigModification;
            return other != null && other.Name == this.Name && other.Path == this.Path && other.Owner == this.Owner && other.Value == this.Value;
        }

        public override int GetHashCode()
        {
            return string.Format("{0}|{1}|{2}|{3}", this.Name, this.Path, this.Owner, this.Value).GetHashCode();
        }
    }
}

namespace Microsoft.SharePoint.WebPartPages
{
    // Mono's WebPart cannot render its own frame, so each web part is rendered by its child controls.
    public class WebPartPage : Page
    {
        protected override void Render(HtmlTextWriter writer)
        {
            foreach (Control control in this.Controls)
            {
                if (control is WebPart)
                {
                    control.FindControl("_");
                    foreach (Control child in control.Controls)
                    {
                        child.RenderControl(writer);
                    }
                }
                else
                {
                    control.RenderControl(writer);
                }
            }
        }
    }
}

namespace Microsoft.Office.Server.Search.Query
{
    public enum ResultType
    {
        RelevantResults
    }

    public class ResultTableCollection : Dictionary<ResultType, DataTableReader>
    {
    }

    public class KeywordQuery
    {
        public KeywordQuery(SPSite site)
        {
        }

        public string QueryText { get; set; }

        public int RowLimit { get; set; }

        /// <summary>
        /// The site passed to the constructor is ignored; rows come from App_Data/people.xml under
        /// the application folder rather than from the search service.
        /// </summary>
        public ResultTableCollection Execute()
        {
            DataSet people = new DataSet();
            people.ReadXml(Path.Combine(HttpRuntime.AppDomainAppPath, "App_Data/people.xml"));
            DataTable found = people.Tables[0].Clone();
            string[] terms = this.QueryText == "*" ? new string[0] : this.QueryText.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (DataRow row in people.Tables[0].Rows)
            {
                if (found.Rows.Count < this.RowLimit && terms.All(term => row.ItemArray.Any(value => value.ToString().IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0)))
                {
                    found.ImportRow(row);
                }
            }
            ResultTableCollection results = new ResultTableCollection();
            results.Add(ResultType.RelevantResults, new DataTableReader(found));
            return results;
        }
    }
}
