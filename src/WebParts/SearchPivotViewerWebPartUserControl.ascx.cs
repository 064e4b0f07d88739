using System;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace PeopleSearchPivot.WebParts
{
    public partial class SearchPivotViewerWebPartUserControl : UserControl
    {
        /// <summary>
        /// Collection file name requested by the viewer, for example Collection "Pictures" gives
        /// "Pictures.cxml"; a null Collection gives ".cxml".
        /// </summary>
        public string Cxml
        {
            get
            {
                // Throws InvalidCastException if this control is hosted by anything other than
                // SearchPivotViewerWebPart.
                SearchPivotViewerWebPart wp = (SearchPivotViewerWebPart)this.Parent;
                string cxmlname = wp.Collection + ".cxml";

                return cxmlname;
            }
        }

        protected void Page_Load(object sender, EventArgs e)
        {

        }
    }
}
