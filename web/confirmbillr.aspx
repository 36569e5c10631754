<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.ConfirmBillR" %>
<html>
<head><title>전자(세금)계산서 확인</title></head>
<body>
<p>전자(세금)계산서를 확인하였습니다.</p>
</body>
</html>
