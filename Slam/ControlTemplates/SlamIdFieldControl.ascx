<%@ Control Language="C#" %>
<%@ Register TagPrefix="SharePoint" Namespace="Microsoft.SharePoint.WebControls" Assembly="Microsoft.SharePoint" %>
<SharePoint:RenderingTemplate ID="SLAMIDFieldControl" runat="server">
    <Template>
        <asp:Literal ID="ltSlamId" runat="server" />
        <asp:TextBox ID="txtSlamId" runat="server" />
    </Template>
</SharePoint:RenderingTemplate>
