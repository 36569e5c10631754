<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.ConfirmBill" %>
<html>
<head><title>전자(세금)계산서 확인</title></head>
<body>
<p>전자(세금)계산서를 확인하였습니다.</p>
<img id="pop_banner" runat="server" src="images/pop_banner.gif" alt="" />
</body>
</html>
