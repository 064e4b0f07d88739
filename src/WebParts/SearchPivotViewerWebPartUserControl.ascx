<%@ Control Language="C#" Inherits="PeopleSearchPivot.WebParts.SearchPivotViewerWebPartUserControl" %>
<object data="data:application/x-silverlight-2," type="application/x-silverlight-2" width="100%" height="600">
    <param name="source" value="/_layouts/ClientBin/PivotViewer.xap" />
    <param name="initParams" value="cxml=<%= this.Cxml %>" />
</object>
