<%@ Application Language="C#" %>
<script runat="server">
    // Mono 6.8 의 Page.ProcessRequest 는 Response.End() 가 던진 중단을 Thread.ResetAbort 로 푸는데, 여러 요청이
    // 동시에 돌 때 드물게 "Unable to reset abort because no abort was requested." (ThreadStateException) 를 던진다.
    // 페이지는 이미 응답을 다 썼으므로 이 예외만 지워서 Mono 의 오류 페이지 대신 페이지 자신의 응답이 나가게 한다.
    void Application_Error(object sender, EventArgs e)
    {
        Exception ex = Server.GetLastError();
        if (ex != null && ex.GetBaseException() is System.Threading.ThreadStateException)
            Server.ClearError();
    }
</script>
