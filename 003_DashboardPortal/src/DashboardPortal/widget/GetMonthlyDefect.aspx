<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="GetMonthlyDefect.aspx.cs" Inherits="WidgetGraph.GetMonthlyDefect" %>
<!DOCTYPE html>
<html>
<head id="Head1" runat="server">
    <title>Monthly Defect Analysis</title>
</head>
<body>
    <form id="GraphForm" runat="server">
        <asp:Chart ID="DefectChart" runat="server" Width="700px" Height="500px">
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
