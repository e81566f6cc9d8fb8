<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BinaryStreamMap.aspx.cs" Inherits="WidgetGraph.BinaryStreamMap" %>
<%@ Register TagPrefix="uc" TagName="Graph" Src="BinaryStreamUserControl.ascx" %>
<uc:Graph ID="graph1" runat="server" />
