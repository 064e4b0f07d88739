// Small working replacement for the Pivot server tools library: serves CXML and Deep Zoom files of a factory's collection.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using System.Xml.Linq;

namespace PivotServerTools
{
    public static class SPPivotSettings
    {
        public static string Query { get; set; }

        public static string DefaultImage { get; set; }

        public static string Xslt { get; set; }

        public static string FacetCategories { get; set; }

        public static int? MaxItems { get; set; }
    }

    public abstract class CollectionFactoryBase
    {
        public string Name { get; set; }

        public virtual void EnsureSettings()
        {
        }

        public abstract Collection MakeCollection();
    }

    public class Collection
    {
        public Collection(string name, string facetCategories, XElement items)
        {
            this.Name = name;
            this.FacetCategories = XElement.Parse(facetCategories);
            this.Items = items;
        }

        public string Name { get; }

        public XElement FacetCategories { get; }

        public XElement Items { get; }
    }

    public static class PivotHttpHandlers
    {
        private const int TileSize = 256;
        private const string DeepZoom = "http://schemas.microsoft.com/deepzoom/2008";

        public static void ServeCxml(HttpContext context)
        {
            Collection collection = PivotHttpHandlers.MakeCollection(Regex.Match(context.Request.Path, @"([^/]+)\.cxml$"));
            int n = 0;
            foreach (XElement item in collection.Items.Elements())
            {
                item.SetAttributeValue("Id", n);
                item.SetAttributeValue("Img", "#" + n++);
            }
            collection.Items.SetAttributeValue("ImgBase", collection.Name + ".dzc");
            XElement cxml = new XElement(collection.Items.Name.Namespace + "Collection", new XAttribute("Name", collection.Name), new XAttribute("SchemaVersion", "1.0"), collection.FacetCategories, collection.Items);
            PivotHttpHandlers.WriteXml(context, cxml.ToString());
        }

        public static void ServeDzc(HttpContext context)
        {
            Collection collection = PivotHttpHandlers.MakeCollection(Regex.Match(context.Request.Path, @"([^/]+)\.dzc$"));
            string items = string.Empty;
            for (int n = 0; n < collection.Items.Elements().Count(); n++)
            {
                items += string.Format("<I Id=\"{0}\" N=\"{0}\" Source=\"{1}/dzi/{0}.dzi\">{2}</I>", n, collection.Name, PivotHttpHandlers.SizeOf(PivotHttpHandlers.LoadPicture(context, collection, n)));
            }
            PivotHttpHandlers.WriteXml(context, string.Format("<Collection MaxLevel=\"8\" TileSize=\"{0}\" Format=\"jpg\" xmlns=\"{1}\"><Items>{2}</Items></Collection>", PivotHttpHandlers.TileSize, PivotHttpHandlers.DeepZoom, items));
        }

        public static void ServeDzi(HttpContext context)
        {
            Match match = Regex.Match(context.Request.Path, @"([^/]+)/dzi/(\d+)\.dzi$");
            Image picture = PivotHttpHandlers.LoadPicture(context, PivotHttpHandlers.MakeCollection(match), int.Parse(match.Groups[2].Value));
            PivotHttpHandlers.WriteXml(context, string.Format("<Image TileSize=\"{0}\" Overlap=\"0\" Format=\"jpg\" xmlns=\"{1}\">{2}</Image>", PivotHttpHandlers.TileSize, PivotHttpHandlers.DeepZoom, PivotHttpHandlers.SizeOf(picture)));
        }

        public static void ServeDeepZoomImage(HttpContext context)
        {
            Match match = Regex.Match(context.Request.Path, @"([^/]+)/dzi/(\d+)_files/(\d+)/(\d+)_(\d+)\.jpg$");
            Image picture = PivotHttpHandlers.LoadPicture(context, PivotHttpHandlers.MakeCollection(match), int.Parse(match.Groups[2].Value));

            // The highest level shows the picture at full size, each level below at half the one above.
            int maxLevel = 0;
            while ((1 << maxLevel) < Math.Max(picture.Width, picture.Height))
            {
                maxLevel++;
            }
            double scale = Math.Pow(2, int.Parse(match.Groups[3].Value) - maxLevel);
            int width = (int)Math.Ceiling(picture.Width * scale);
            int height = (int)Math.Ceiling(picture.Height * scale);
            int left = int.Parse(match.Groups[4].Value) * PivotHttpHandlers.TileSize;
            int top = int.Parse(match.Groups[5].Value) * PivotHttpHandlers.TileSize;
            Bitmap tile = new Bitmap(Math.Min(PivotHttpHandlers.TileSize, width - left), Math.Min(PivotHttpHandlers.TileSize, height - top));
            using (Graphics graphics = Graphics.FromImage(tile))
            {
                graphics.DrawImage(picture, -left, -top, width, height);
            }
            PivotHttpHandlers.WriteJpeg(context, tile);
        }

        public static void ServeImageTile(HttpContext context)
        {
            Match match = Regex.Match(context.Request.Path, @"([^/]+)_files/(\d+)/(\d+)_(\d+)\.jpg$");
            Collection collection = PivotHttpHandlers.MakeCollection(match);
            int cell = 1 << int.Parse(match.Groups[2].Value);
            int left = int.Parse(match.Groups[3].Value) * PivotHttpHandlers.TileSize;
            int top = int.Parse(match.Groups[4].Value) * PivotHttpHandlers.TileSize;
            Bitmap tile = new Bitmap(PivotHttpHandlers.TileSize, PivotHttpHandlers.TileSize);
            using (Graphics graphics = Graphics.FromImage(tile))
            {
                for (int n = 0; n < collection.Items.Elements().Count(); n++)
                {
                    // Morton order: x from the even bits of n, y from the odd bits.
                    int x = 0;
                    int y = 0;
                    for (int bit = 0; bit < 16; bit++)
                    {
                        x |= ((n >> (2 * bit)) & 1) << bit;
                        y |= ((n >> (2 * bit + 1)) & 1) << bit;
                    }
                    Rectangle place = new Rectangle(x * cell - left, y * cell - top, cell, cell);
                    if (place.IntersectsWith(new Rectangle(0, 0, PivotHttpHandlers.TileSize, PivotHttpHandlers.TileSize)))
                    {
                        Image picture = PivotHttpHandlers.LoadPicture(context, collection, n);
                        float scale = (float)cell / Math.Max(picture.Width, picture.Height);
                        graphics.DrawImage(picture, place.X, place.Y, picture.Width * scale, picture.Height * scale);
                    }
                }
            }
            PivotHttpHandlers.WriteJpeg(context, tile);
        }

        // Finds the factory named in the URL among the loaded assemblies and makes its collection.
        private static Collection MakeCollection(Match match)
        {
            foreach (Type type in AppDomain.CurrentDomain.GetAssemblies().SelectMany(assembly => assembly.GetTypes()))
            {
                if (type.IsSubclassOf(typeof(CollectionFactoryBase)) && !type.IsAbstract)
                {
                    CollectionFactoryBase factory = (CollectionFactoryBase)Activator.CreateInstance(type);
                    if (factory.Name == match.Groups[1].Value)
                    {
                        factory.EnsureSettings();
                        return factory.MakeCollection();
                    }
                }
            }
            throw new HttpException(404, "No such collection");
        }

        private static Image LoadPicture(HttpContext context, Collection collection, int n)
        {
            XElement item = collection.Items.Elements().ElementAtOrDefault(n);
            if (item == null)
            {
                throw new HttpException(404, "No such item");
            }
            using (WebClient client = new WebClient())
            {
                return Image.FromStream(new MemoryStream(client.DownloadData(new Uri(context.Request.Url, item.Attribute("Img").Value))));
            }
        }

        private static string SizeOf(Image picture)
        {
            return string.Format("<Size Width=\"{0}\" Height=\"{1}\"/>", picture.Width, picture.Height);
        }

        private static void WriteXml(HttpContext context, string document)
        {
            context.Response.ContentType = "text/xml";
            context.Response.Write(document);
        }

        private static void WriteJpeg(HttpContext context, Bitmap tile)
        {
            MemoryStream jpeg = new MemoryStream();
            tile.Save(jpeg, ImageFormat.Jpeg);
            context.Response.ContentType = "image/jpeg";
            context.Response.BinaryWrite(jpeg.ToArray());
        }
    }
}
