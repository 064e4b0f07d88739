/*
 * Adds IIS handler mappings and MIME types to the web application's web.config when the feature is
 * activated, and takes them out again when it is deactivated. Both paths get their entries from
 * CreateConfigModifications, so the entries removed are built with the same Path, Name, Owner and
 * Value as the ones added. After the collection is changed, Update saves the web application and
 * ApplyWebConfigModifications then writes the stored set out to web.config. The handler classes
 * registered are the five in CxmlHandler.cs, each reached through its assembly-qualified type
 * name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace PeopleSearchPivot.Features.PivotJitServer
{
    [Guid("2636a426-df71-4970-83e3-2862a5bef99b")]
    public class PivotJitServerEventReceiver : SPFeatureReceiver
    {
        /// <summary>
        /// Set as the Owner of every modification, which tags all eight entries as belonging to
        /// this feature.
        /// </summary>
        private const string FeatureId = "be5593ba-2c46-43af-a308-5ab8683b950b";

        /// <summary>
        /// Used as handler path patterns, and with the leading '*' trimmed as MIME file extensions,
        /// so '*.cxml' also yields '.cxml'.
        /// </summary>
        private const string CxmlExt = @"*.cxml";
        private const string DzcExt = @"*.dzc";
        private const string DziExt = @"*.dzi";

        private const string DeepZoomImageHandlerPath = @"*/dzi/*_files/*/*_*.jpg";
        private const string ImageTileHandlerPath = @"*_files/*/*_*.jpg";

        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            // The 'as' cast gives null unless the feature's parent is a web application, and the
            // loop below would then throw.
            SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;

            // Entries are only queued here; nothing reaches web.config until the web application
            // is saved and ApplyWebConfigModifications runs.
            foreach (SPWebConfigModification modification in this.CreateConfigModifications())
            {
                webApp.WebConfigModifications.Add(modification);
            }

            // Saving comes first because ApplyWebConfigModifications works from the stored
            // modification collection, not from this in-memory object.
            webApp.Update();
            webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            SPWebApplication webApp = properties.Feature.Parent as SPWebApplication;

            // Entries are rebuilt here with the same values that were used on activation.
            foreach (SPWebConfigModification modification in this.CreateConfigModifications())
            {
                webApp.WebConfigModifications.Remove(modification);
            }

            // Same save-then-apply order as activation, so the handler and MIME entries leave
            // web.config only after the removal is stored.
            webApp.Update();
            webApp.Farm.Services.GetValue<SPWebService>().ApplyWebConfigModifications();
        }

        /// <summary>
        /// Builds eight modifications: five handler entries under system.webServer/handlers and
        /// three mimeMap entries under staticContent. Each is of type EnsureChildNode with an XPath
        /// Name, so a node is written only when no child matching that XPath is already present,
        /// and activating twice does not duplicate entries.
        /// </summary>
        private List<SPWebConfigModification> CreateConfigModifications()
        {
            List<SPWebConfigModification> configModifications = new List<SPWebConfigModification>();
            SPWebConfigModification modification;

            // cxml handler
            string cxmlHandlerClass = typeof(CxmlHandler).AssemblyQualifiedName;
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/handlers";
            // Name is the XPath that finds this node again, for example add[@path='*.cxml'], so it
            // must select the element that Value creates.
            modification.Name = string.Format("add[@path='{0}']", CxmlExt);
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            // Only GET requests are mapped, and the integratedMode precondition limits the mapping
            // to application pools in the integrated pipeline.
            modification.Value = string.Format("<add name=\"CXML\" verb=\"GET\" path=\"{0}\" type=\"{1}\" preCondition=\"integratedMode\"/>", CxmlExt, cxmlHandlerClass);

            configModifications.Add(modification);

            // dzc handler
            string dzcHandlerClass = typeof(DzcHandler).AssemblyQualifiedName;
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/handlers";
            modification.Name = string.Format("add[@path='{0}']", DzcExt);
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = string.Format("<add name=\"DZC\" verb=\"GET\" path=\"{0}\" type=\"{1}\" preCondition=\"integratedMode\"/>", DzcExt, dzcHandlerClass);

            configModifications.Add(modification);

            // dzi handler
            string dziHandlerClass = typeof(DziHandler).AssemblyQualifiedName;
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/handlers";
            modification.Name = string.Format("add[@path='{0}']", DziExt);
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = string.Format("<add name=\"DZI\" verb=\"GET\" path=\"{0}\" type=\"{1}\" preCondition=\"integratedMode\"/>", DziExt, dziHandlerClass);

            configModifications.Add(modification);

            // DeepZoomImageHandler
            string deepZoomImageHandlerClass = typeof(DeepZoomImageHandler).AssemblyQualifiedName;
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/handlers";
            modification.Name = string.Format("add[@path='{0}']", DeepZoomImageHandlerPath);
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = string.Format("<add name=\"DeepZoomImage\" verb=\"GET\" path=\"{0}\" type=\"{1}\" preCondition=\"integratedMode\"/>", DeepZoomImageHandlerPath, deepZoomImageHandlerClass);

            configModifications.Add(modification);

            // ImageTileHandler
            string imageTileClass = typeof(ImageTileHandler).AssemblyQualifiedName;
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/handlers";
            modification.Name = string.Format("add[@path='{0}']", ImageTileHandlerPath);
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = string.Format("<add name=\"ImageTile\" verb=\"GET\" path=\"{0}\" type=\"{1}\" preCondition=\"integratedMode\"/>", ImageTileHandlerPath, imageTileClass);

            configModifications.Add(modification);

            // CXML mime
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/staticContent";
            // TrimStart('*') turns '*.cxml' into '.cxml', which matches the fileExtension
            // attribute written in Value.
            modification.Name = string.Format("mimeMap[@fileExtension='{0}']", CxmlExt.TrimStart('*'));
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            // .cxml is served as text/cxml, while .dzc and .dzi below are served as text/xml.
            modification.Value = "<mimeMap fileExtension=\".cxml\" mimeType=\"text/cxml\" />";

            configModifications.Add(modification);

            // DZC mime
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/staticContent";
            modification.Name = string.Format("mimeMap[@fileExtension='{0}']", DzcExt.TrimStart('*'));
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = "<mimeMap fileExtension=\".dzc\" mimeType=\"text/xml\" />";

            configModifications.Add(modification);

            // DZI mime
            modification = new SPWebConfigModification();
            modification.Path = "configuration/system.webServer/staticContent";
            modification.Name = string.Format("mimeMap[@fileExtension='{0}']", DziExt.TrimStart('*'));
            modification.Sequence = 0;
            modification.Owner = PivotJitServerEventReceiver.FeatureId;
            modification.Type = SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode;
            modification.Value = "<mimeMap fileExtension=\".dzi\" mimeType=\"text/xml\" />";

            configModifications.Add(modification);

            return configModifications;
        }
    }
}
