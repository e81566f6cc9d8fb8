<%@ Page Language="C#" AutoEventWireup="true" CodeBehind="BannerGauge.aspx.cs" Inherits="WidgetGraph.BannerGauge" %>
