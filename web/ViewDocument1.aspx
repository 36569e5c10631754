<%@ Page Language="C#" AutoEventWireup="true" Inherits="DRABETRO.AlriLia.Application.Web.Api.ViewDocument1" %>
<html>
<head><title>ViewDocument1</title>
<script type="text/javascript">
function DownloadXmlDocument(key) { location.href = "XmlDocDownload.aspx?acckey=" + key; }
</script>
</head>
<body>
<form id="fmprint" runat="server">
<img id="imgTitle" runat="server" alt="" /><br />
<input type="checkbox" id="chkViewMain" runat="server" /> <input type="checkbox" id="chkViewDetail" runat="server" />
<div id="viewer" runat="server"></div>
<div id="ntsMsg" runat="server"></div>
<div id="fileList" runat="server"></div>
<div id="taxaspemail" runat="server"><asp:Label ID="lblSystemEmail" runat="server" /></div>
<img id="btnAgreement" runat="server" alt="승인" />
<img id="btnReject" runat="server" alt="거부" />
<img id="btnPrint" runat="server" alt="출력" onclick="window.open('PrintDocument1.aspx?acckey=' + document.getElementById('acckey').value)" />
<img id="btnPdfDownload" runat="server" alt="PDF" onclick="document.getElementById('btnPlaceHolder').click()" />
<asp:Button ID="btnPlaceHolder" runat="server" Text="PDF" OnClick="btnPlaceHolder_Click" style="display:none" />
<input type="hidden" id="acckey" runat="server" />
<input type="hidden" id="read_state" runat="server" />
<input type="hidden" id="proc_state" runat="server" />
<input type="hidden" id="NTS_return_state" runat="server" />
<input type="hidden" id="NTS_process_statuscode" runat="server" />
<input type="hidden" id="NTS_create_time" runat="server" />
<input type="hidden" id="NTS_procresult_time" runat="server" />
<input type="hidden" id="print_msg1" runat="server" />
<input type="hidden" id="print_issue_id" runat="server" />
</form>
</body>
</html>
