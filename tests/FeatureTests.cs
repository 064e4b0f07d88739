// Tests of the feature that registers the handlers in a web application.
using System;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using PeopleSearchPivot.Features.PivotJitServer;
using Xunit;

namespace PeopleSearchPivot.Tests
{
    public class FeatureTests
    {
        [Fact]
        public void ActivationQueuesHandlersAndMimeMapsAndDeactivationRemovesThem()
        {
            SPWebApplication webApp = new SPWebApplication();
            SPFeatureReceiverProperties properties = new SPFeatureReceiverProperties();
            properties.Feature = new SPFeature();
            properties.Feature.Parent = webApp;
            PivotJitServerEventReceiver receiver = new PivotJitServerEventReceiver();

            receiver.FeatureActivated(properties);

            // Handler values keep the order the receiver added them in, since handlers[i] is
            // checked against paths[i] and types[i].
            string[] handlers = webApp.WebConfigModifications.Where(m => m.Path.EndsWith("handlers")).Select(m => m.Value).ToArray();
            string[] paths = { "*.cxml", "*.dzc", "*.dzi", "*/dzi/*_files/*/*_*.jpg", "*_files/*/*_*.jpg" };
            Type[] types = { typeof(CxmlHandler), typeof(DzcHandler), typeof(DziHandler), typeof(DeepZoomImageHandler), typeof(ImageTileHandler) };
            Assert.Equal(5, handlers.Length);
            for (int i = 0; i < 5; i++)
            {
                // Path and assembly-qualified type name must appear side by side in this form
                // inside each value.
                Assert.Contains(string.Format("path=\"{0}\" type=\"{1}\"", paths[i], types[i].AssemblyQualifiedName), handlers[i]);
            }
            // Takes the text between the first two single quotes of each Name, e.g. .cxml, and
            // checks both the extensions and their order.
            Assert.Equal(new string[] { ".cxml", ".dzc", ".dzi" }, webApp.WebConfigModifications.Where(m => m.Path.EndsWith("staticContent")).Select(m => m.Name.Split('\'')[1]));

            receiver.FeatureDeactivating(properties);

            Assert.Empty(webApp.WebConfigModifications);
        }
    }
}
