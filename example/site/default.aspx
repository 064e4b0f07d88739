<%@ Page Language="C#" Inherits="Microsoft.SharePoint.WebPartPages.WebPartPage" %>
<%@ Register TagPrefix="pivot" Namespace="PeopleSearchPivot.WebParts" Assembly="PeopleSearchPivot" %>
<html>
<body>
    <pivot:SearchPivotViewerWebPart runat="server" Query="research" MaxItems="2" />
</body>
</html>
