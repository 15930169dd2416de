<%@ Page Language="C#" Inherits="Slam.Example.ListFormPage" %>
<!DOCTYPE html>
<html>
<head runat="server">
    <title>SLAM host example</title>
</head>
<body>
    <form id="form1" runat="server">
        <asp:PlaceHolder ID="formArea" runat="server" />
        <p><asp:Literal ID="status" runat="server" /></p>
        <asp:PlaceHolder ID="itemsArea" runat="server" />
    </form>
</body>
</html>
