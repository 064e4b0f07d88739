// Collection of the people that a SharePoint search finds.
using System.Data;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using Microsoft.Office.Server.Search.Query;
using Microsoft.SharePoint;
using PivotServerTools;

namespace PeopleSearchPivot.CollectionFactories
{
    /// <summary>
    /// Builds the "People" collection: a keyword search over the current site, its result rows
    /// turned into XML, then into CXML items by an XSLT stylesheet taken from the settings.
    /// </summary>
    public class SPPeopleSearch : CollectionFactoryBase
    {
        // One Item a person; Img falls back to the DefaultImage parameter.
        private const string PeopleXslt = @"<xsl:stylesheet version=""1.0"" xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"" xmlns=""http://schemas.microsoft.com/collection/metadata/2009"">
<xsl:param name=""DefaultImage""/>
<xsl:template match=""/""><Items><xsl:for-each select=""*/*"">
<Item Name=""{PreferredName}"" Href=""{Path}"" Img=""{PictureURL}"">
<xsl:if test=""not(string(PictureURL))""><xsl:attribute name=""Img""><xsl:value-of select=""$DefaultImage""/></xsl:attribute></xsl:if>
<Description><xsl:value-of select=""JobTitle""/></Description>
<Facets><Facet Name=""Department""><String Value=""{Department}""/></Facet><Facet Name=""Job Title""><String Value=""{JobTitle}""/></Facet></Facets>
</Item></xsl:for-each></Items></xsl:template>
</xsl:stylesheet>";

        /// <summary>
        /// Declares the two categories the stylesheet's Facets use; the names must match, and both
        /// documents use the same CXML namespace.
        /// </summary>
        private const string PeopleFacetCategories = @"<FacetCategories xmlns=""http://schemas.microsoft.com/collection/metadata/2009"">
<FacetCategory Name=""Department"" Type=""String""/><FacetCategory Name=""Job Title"" Type=""String""/></FacetCategories>";

        public SPPeopleSearch()
        {
            // The collection is found by this name, so People.cxml and its other URLs reach this
            // factory.
            this.Name = "People";
        }

        public override void EnsureSettings()
        {
            // Each setting is set only while null, so a value put into the static SPPivotSettings
            // earlier wins, and the settings are shared by every request in the application
            // domain.
            SPPivotSettings.Query = SPPivotSettings.Query ?? "*";
            SPPivotSettings.MaxItems = SPPivotSettings.MaxItems ?? 100;
            SPPivotSettings.DefaultImage = SPPivotSettings.DefaultImage ?? "/_layouts/images/person.gif";
            SPPivotSettings.Xslt = SPPivotSettings.Xslt ?? SPPeopleSearch.PeopleXslt;
            SPPivotSettings.FacetCategories = SPPivotSettings.FacetCategories ?? SPPeopleSearch.PeopleFacetCategories;
        }

        public override Collection MakeCollection()
        {
            KeywordQuery query = new KeywordQuery(SPContext.Current.Site);
            query.QueryText = SPPivotSettings.Query;
            // MaxItems.Value throws if MaxItems is null, so EnsureSettings has to run first, as
            // MakeCollection in PivotHttpHandlers does.
            query.RowLimit = SPPivotSettings.MaxItems.Value;
            DataTable results = new DataTable("Result");
            results.Load(query.Execute()[ResultType.RelevantResults]);

            StringWriter resultsXml = new StringWriter();
            results.WriteXml(resultsXml);
            XslCompiledTransform transform = new XslCompiledTransform();
            // The stylesheet is compiled from the setting on every call, so a changed Xslt takes
            // effect on the next request.
            transform.Load(XmlReader.Create(new StringReader(SPPivotSettings.Xslt)));
            XsltArgumentList arguments = new XsltArgumentList();
            // The empty string is the namespace URI of the DefaultImage parameter, which has none.
            arguments.AddParam("DefaultImage", string.Empty, SPPivotSettings.DefaultImage);
            XDocument items = new XDocument();
            // The using block closes the writer so the transform output is complete in items
            // before Root is read.
            using (XmlWriter writer = items.CreateWriter())
            {
                transform.Transform(XmlReader.Create(new StringReader(resultsXml.ToString())), arguments, writer);
            }

            return new Collection(this.Name, SPPivotSettings.FacetCategories, items.Root);
        }
    }
}
