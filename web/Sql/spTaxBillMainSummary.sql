CREATE PROCEDURE dbo.spTaxBillMainSummary
 @month varchar(7), @doc_gubn varchar(1)
AS
BEGIN
 SET NOCOUNT ON
 IF ISNULL(@doc_gubn, '') = '' SET @doc_gubn = '1'
 IF ISNULL(@month, '') = '' SET @month = CONVERT(varchar(7), GETDATE(), 102)
 SELECT 'SALES' AS summary_gubn, @doc_gubn AS doc_gubn, c.state_code, c.state_name,
  COUNT(m.dockey) AS doc_cnt, ISNULL(SUM(m.svc_amt), 0) AS svc_amt, ISNULL(SUM(m.tax_amt), 0) AS tax_amt, ISNULL(SUM(m.tot_amt), 0) AS tot_amt
 FROM (SELECT '11' AS state_code, N'미발행' AS state_name UNION ALL SELECT '12', N'미열람'
  UNION ALL SELECT '15', N'반려' UNION ALL SELECT '21', N'대기중') c
 LEFT OUTER JOIN doclstmst m ON m.doc_gubn = @doc_gubn AND SUBSTRING(m.dp_date, 1, 7) = @month AND (
   (c.state_code = '11' AND m.proc_state = 'W' AND m.read_state IN ('0','1'))
   OR (c.state_code = '12' AND m.proc_state = 'S' AND m.read_state = '0')
   OR (c.state_code = '15' AND m.proc_state = 'F' AND m.read_state IN ('0','1'))
   OR (c.state_code = '21' AND m.proc_state = 'S' AND m.read_state = '2'))
 GROUP BY c.state_code, c.state_name
 UNION ALL
 SELECT 'BUY', @doc_gubn, c.state_code, c.state_name,
  COUNT(m.dockey), ISNULL(SUM(m.svc_amt), 0), ISNULL(SUM(m.tax_amt), 0), ISNULL(SUM(m.tot_amt), 0)
 FROM (SELECT '12' AS state_code, N'미열람' AS state_name UNION ALL SELECT '13', N'수신문서') c
 LEFT OUTER JOIN buydoclstmst m ON m.doc_gubn = @doc_gubn AND SUBSTRING(m.dp_date, 1, 7) = @month AND (
   (c.state_code = '12' AND m.proc_state = 'S' AND m.read_state = '0')
   OR (c.state_code = '13' AND m.proc_state = 'S' AND m.read_state IN ('0','1')))
 GROUP BY c.state_code, c.state_name
 UNION ALL
 SELECT 'NTS', @doc_gubn, c.state_code, c.state_name,
  COUNT(m.dockey), ISNULL(SUM(m.svc_amt), 0), ISNULL(SUM(m.tax_amt), 0), ISNULL(SUM(m.tot_amt), 0)
 FROM (SELECT '1' AS state_code, N'미전송' AS state_name UNION ALL SELECT '2', N'전송오류' UNION ALL SELECT '3', N'국세청거부') c
 LEFT OUTER JOIN doclstmst m ON m.doc_gubn = @doc_gubn AND SUBSTRING(m.dp_date, 1, 7) = @month AND (
   (c.state_code = '1' AND m.proc_state <> 'D' AND m.proc_state <> 'W' AND m.dockey NOT IN
     (SELECT n.dockey FROM ntstaxinvoice n WHERE n.dockey IS NOT NULL))
   OR (c.state_code = '2' AND m.dockey IN
     (SELECT n.dockey FROM ntstaxinvoice n WHERE n.return_state IN ('1','2')))
   OR (c.state_code = '3' AND m.dockey IN (SELECT n.dockey FROM ntstaxinvoice n
     WHERE n.return_state = '3' AND n.failreson_statuscode <> 'SUC001')))
 GROUP BY c.state_code, c.state_name
 ORDER BY summary_gubn DESC, state_code
END
