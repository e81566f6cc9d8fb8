<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BannerGraph.aspx.cs" Inherits="WidgetGraph.BannerGraph" %>
<!DOCTYPE html>
<html>
<body>
    <asp:Chart ID="BannerChart" runat="server">
        <Titles>
            <asp:Title Name="Title" />
        </Titles>
        <ChartAreas>
            <asp:ChartArea Name="ChartArea" />
        </ChartAreas>
    </asp:Chart>
</body>
</html>
