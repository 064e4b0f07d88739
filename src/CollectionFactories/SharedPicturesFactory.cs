// Collection of the pictures in the web's "Shared Pictures" library.
using System.IO;
using System.Xml.Linq;
using Microsoft.SharePoint;
using PivotServerTools;

namespace PeopleSearchPivot.CollectionFactories
{
    public class SharedPicturesFactory : CollectionFactoryBase
    {
        /// <summary>
        /// CXML namespace every element here is built in; ServeCxml names the Collection element
        /// after the namespace of Items, so it must be set.
        /// </summary>
        private static readonly XNamespace Cxml = "http://schemas.microsoft.com/collection/metadata/2009";

        public SharedPicturesFactory()
        {
            this.Name = "Pictures";
        }

        public override Collection MakeCollection()
        {
            SPWeb web = SPContext.Current.Web;
            XElement items = new XElement(SharedPicturesFactory.Cxml + "Items");
            // Items come in the list's order, which fixes each picture's index in the CXML, DZC
            // and tile URLs.
            foreach (SPListItem picture in web.Lists["Shared Pictures"].Items)
            {
                string url = string.Format("{0}/{1}", web.Url, picture.Url);
                items.Add(new XElement(SharedPicturesFactory.Cxml + "Item",
                    new XAttribute("Name", picture.Title),
                    new XAttribute("Img", url),
                    new XAttribute("Href", url),
                    new XElement(SharedPicturesFactory.Cxml + "Facets",
                        new XElement(SharedPicturesFactory.Cxml + "Facet", new XAttribute("Name", "File Type"),
                            new XElement(SharedPicturesFactory.Cxml + "String", new XAttribute("Value", Path.GetExtension(picture.Url).TrimStart('.')))))));
            }

            // The category Name must equal the Facet Name used above.
            string facetCategories = string.Format("<FacetCategories xmlns=\"{0}\"><FacetCategory Name=\"File Type\" Type=\"String\"/></FacetCategories>", SharedPicturesFactory.Cxml);
            return new Collection(this.Name, facetCategories, items);
        }
    }
}
