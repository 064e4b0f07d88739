<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebPartPages.WebPartPage" %>
<%@ Register TagPrefix="pivot" Namespace="PeopleSearchPivot.WebParts" Assembly="PeopleSearchPivot" %>
<html>
<body>
    <pivot:SearchPivotViewerWebPart runat="server" Collection="Pictures" />
</body>
</html>
