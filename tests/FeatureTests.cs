// Tests of the feature that registers the handlers in a web application.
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

            string[] handlers = webApp.WebConfigModifications.Where(m => m.Path == "configuration/system.webServer/handlers").Select(m => m.Value).ToArray();
            Assert.Equal(5, handlers.Length);
            Assert.Contains(string.Format("path=\"*.cxml\" type=\"{0}\"", typeof(CxmlHandler).AssemblyQualifiedName), handlers[0]);
            Assert.Contains(string.Format("path=\"*.dzc\" type=\"{0}\"", typeof(DzcHandler).AssemblyQualifiedName), handlers[1]);
            Assert.Contains(string.Format("path=\"*.dzi\" type=\"{0}\"", typeof(DziHandler).AssemblyQualifiedName), handlers[2]);
            Assert.Contains(string.Format("path=\"*/dzi/*_files/*/*_*.jpg\" type=\"{0}\"", typeof(DeepZoomImageHandler).AssemblyQualifiedName), handlers[3]);
            Assert.Contains(string.Format("path=\"*_files/*/*_*.jpg\" type=\"{0}\"", typeof(ImageTileHandler).AssemblyQualifiedName), handlers[4]);
            Assert.Equal(new string[] { ".cxml", ".dzc", ".dzi" }, webApp.WebConfigModifications.Where(m => m.Path == "configuration/system.webServer/staticContent").Select(m => m.Name.Split('\'')[1]));

            receiver.FeatureDeactivating(properties);

            Assert.Empty(webApp.WebConfigModifications);
        }
    }
}
