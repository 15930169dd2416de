<%@ Page Language="C#" Inherits="Slam.Layouts.SLAM.LogSettings" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<!DOCTYPE html>
<html>
<head>
    <title><SharePoint:EncodedLiteral ID="EncodedLiteral1" runat="server" Text="SLAM > Log Settings" /></title>
</head>
<body>
    <h1><SharePoint:EncodedLiteral ID="EncodedLiteral2" runat="server" Text="Site Settings > SLAM > Log Settings" /></h1>
</body>
</html>
