/*
 * Hosts the Pivot viewer user control and exposes its settings in the tool pane. Collection is
 * stored on this instance, while Query, DefaultImage, Xslt, FacetCategories and MaxItems are read
 * and written through the type PivotServerTools.SPPivotSettings and not through fields here.
 * CreateChildControls chooses a collection factory from Collection, calls EnsureSettings on it,
 * and then loads the ascx control, whose Cxml property reads Collection back from this web part.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls.WebParts;
using System.ComponentModel;
using Microsoft.SharePoint.WebPartPages;

namespace PeopleSearchPivot.WebParts
{
    public class SearchPivotViewerWebPart : WebPart
    {
        /// <summary>
        /// LoadControl resolves the leading ~ against the application root.
        /// </summary>
        private const string _ascxPath = @"~/_CONTROLTEMPLATES/PeopleSearchPivot/SearchPivotViewer/SearchPivotViewerWebPartUserControl.ascx";

        /// <summary>
        /// Backing field for Collection, the only setting kept on the web part instance itself.
        /// </summary>
        string _collection;
        [
        WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("Pivot Properties"),
        WebDisplayName("Collection name"),
        Description("Type a cxml collection name.")
        ]
		public string Collection
		{
			get { return _collection; }
			set { _collection = value; }
		}

        [
        WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("Pivot Properties"),
        WebDisplayName("Search query"),
        Description("Type a search query here.")
        ]
        public string Query
        {
            get { return PivotServerTools.SPPivotSettings.Query; }
            set { PivotServerTools.SPPivotSettings.Query = value; }
        }

        [
        WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("Pivot Properties"),
        WebDisplayName("Default image"),
        Description("Path to default image.")
        ]
        public string DefaultImage
        {
            get { return PivotServerTools.SPPivotSettings.DefaultImage; }
            set { PivotServerTools.SPPivotSettings.DefaultImage = value; }
        }

        [
        WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("Pivot Properties"),
        WebDisplayName("Xslt"),
        Description("Xslt transformation for query result.")
        ]
        public string Xslt
        {
            get { return PivotServerTools.SPPivotSettings.Xslt; }
            set { PivotServerTools.SPPivotSettings.Xslt = value; }
        }

        [
        WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("Pivot Properties"),
        WebDisplayName("FacetCategories"),
        Description("FacetCategories settings xml.")
        ]
        public string FacetCategories
        {
            get { return PivotServerTools.SPPivotSettings.FacetCategories; }
            set { PivotServerTools.SPPivotSettings.FacetCategories = value; }
        }

        [
        WebBrowsable(true),
        Personalizable(PersonalizationScope.Shared),
        Category("Pivot Properties"),
        WebDisplayName("Maximum query result"),
        Description("Maximum search query result.")
        ]
        public int MaxItems
        {
            get 
            {
                // MaxItems there is nullable, so an unset value shows as 0 in the tool pane, and
                // saving the pane writes that 0 back.
                return PivotServerTools.SPPivotSettings.MaxItems == null ? 0 : PivotServerTools.SPPivotSettings.MaxItems.Value; 
            }
            set { PivotServerTools.SPPivotSettings.MaxItems = value; }
        }

        protected override void CreateChildControls()
        {
            PivotServerTools.CollectionFactoryBase collectionFactory;

            // Exact, case-sensitive match: 'pictures', an empty string or null all select
            // SPPeopleSearch.
            if ("Pictures".Equals(this.Collection))
            {
                collectionFactory = new CollectionFactories.SharedPicturesFactory();
            }
            else
            {
                collectionFactory = new CollectionFactories.SPPeopleSearch();
            }
            
            // Called before the user control is loaded and added, and the factory is used here for
            // this call only.
            collectionFactory.EnsureSettings();

            Control control = this.Page.LoadControl(_ascxPath);

            // Adding the control makes this web part its Parent, which the control's Cxml property
            // casts back to SearchPivotViewerWebPart.
            this.Controls.Add(control);
        }
    }
}
