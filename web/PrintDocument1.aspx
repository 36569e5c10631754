<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.PrintDocument1" %>
<html>
<head id="Head1" runat="server"><title>PrintDocument1</title></head>
<body>
<form id="fmprint" runat="server">
<img id="imgTitle" runat="server" alt="" /><br />
<input type="checkbox" id="chkViewMain" runat="server" /> <input type="checkbox" id="chkViewDetail" runat="server" />
<img id="btnPrint" runat="server" alt="출력" onclick="window.print()" />
<div id="viewer" runat="server"></div>
<input type="hidden" id="acckey" runat="server" />
<input type="hidden" id="dp" runat="server" />
<input type="hidden" id="vp" runat="server" />
<input type="hidden" id="read_state" runat="server" />
<input type="hidden" id="proc_state" runat="server" />
</form>
</body>
</html>
