<%@ Control Language="C#" AutoEventWireup="true" CodeBehind="BinaryStreamUserControl.ascx.cs" Inherits="WidgetGraph.BinaryStreamUserControl" %>
<asp:Chart ID="mainChart" runat="server">
    <Titles>
        <asp:Title Name="Title" />
    </Titles>
    <ChartAreas>
        <asp:ChartArea Name="ChartArea" />
    </ChartAreas>
</asp:Chart>
