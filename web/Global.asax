<%@ Application Language="C#" %>
<script runat="server">
    // Mono 6.8: 페이지가 Response.End() 의 ThreadAbortException 을 catch 로 삼키면 그 중단 요청이 스레드에 남는다.
    // 그대로 두면 같은 스레드가 맡은 다음 요청에서 catch 절을 나올 때 다시 던져지고, Page.ProcessRequest 의
    // Thread.ResetAbort 가 "Unable to reset abort because no abort was requested." 로 실패한다 (빈 응답이나 500).
    // .NET 이었다면 이미 풀렸을 그 중단을 요청이 끝날 때 풀어 둔다.
    void Application_EndRequest(object sender, EventArgs e)
    {
        if ((System.Threading.Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) != 0)
            System.Threading.Thread.ResetAbort();
    }
</script>
