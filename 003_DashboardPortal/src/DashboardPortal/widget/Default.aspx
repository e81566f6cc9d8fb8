<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="Default.aspx.cs" Inherits="WidgetGraph.Default" %>
<!DOCTYPE html>
<html>
<head>
    <title>Yearly Defect Analysis</title>
</head>
<body>
    <form id="GraphForm" runat="server">
        <asp:DropDownList ID="SiteCmb" runat="server" AutoPostBack="true" />
        <asp:DropDownList ID="AssetTypeCmb" runat="server" AutoPostBack="true" />
        <br />
        <asp:Chart ID="MainChart" runat="server" Width="700px" Height="500px">
            <Titles>
                <asp:Title Name="Title" />
            </Titles>
            <ChartAreas>
                <asp:ChartArea Name="MainChartArea" />
            </ChartAreas>
        </asp:Chart>
    </form>
</body>
</html>
