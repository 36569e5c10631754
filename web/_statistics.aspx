<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api._statistics" %>
