<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BinaryStreamChart.aspx.cs" Inherits="WidgetGraph.BinaryStreamChart" %>
<%@ Register TagPrefix="uc" TagName="Graph" Src="BinaryStreamUserControl.ascx" %>
<uc:Graph ID="graph1" runat="server" />
