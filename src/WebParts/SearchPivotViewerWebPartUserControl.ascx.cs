using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PeopleSearchPivot.WebParts
{
    public partial class SearchPivotViewerWebPartUserControl : UserControl
    {
        /// <summary>
        /// Collection file name requested by the viewer, for example Collection "Pictures" gives
        /// "Pictures.cxml"; any other value, as in the web part, gives "People.cxml".
        /// </summary>
        public string Cxml
        {
            get
            {
                // Throws InvalidCastException if this control is hosted by anything other than
                // SearchPivotViewerWebPart.
                SearchPivotViewerWebPart wp = (SearchPivotViewerWebPart)this.Parent;
                return ("Pictures".Equals(wp.Collection) ? wp.Collection : "People") + ".cxml";
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
