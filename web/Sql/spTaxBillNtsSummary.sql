CREATE PROCEDURE dbo.spTaxBillNtsSummary
 @date_from varchar(10), @date_to varchar(10), @user_id varchar(50), @doc_gubn varchar(1)
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @uid varchar(50), @d1 varchar(8), @d2 varchar(8)
 IF ISNULL(@doc_gubn, '') = '' SET @doc_gubn = '1'
 IF ISNULL(@date_from, '') = '' SET @date_from = '0000.00.00'
 IF ISNULL(@date_to, '') = '' SET @date_to = '9999.12.30'
 SET @uid = CASE WHEN ISNULL(@user_id, '') = '' THEN '%' ELSE @user_id END
 SET @d1 = REPLACE(@date_from, '.', '')
 SET @d2 = CONVERT(varchar(8), CONVERT(int, REPLACE(@date_to, '.', '')) + 1)
 SELECT 'NTS' AS summary_gubn, @doc_gubn AS doc_gubn, c.state_code, c.state_name,
  COUNT(m.dockey) AS doc_cnt, ISNULL(SUM(m.svc_amt), 0) AS svc_amt, ISNULL(SUM(m.tax_amt), 0) AS tax_amt, ISNULL(SUM(m.tot_amt), 0) AS tot_amt
 FROM (SELECT '1' AS state_code, N'미전송' AS state_name UNION ALL SELECT '2', N'전송오류'
  UNION ALL SELECT '3', N'국세청거부' UNION ALL SELECT '4', N'전송완료' UNION ALL SELECT '5', N'전체') c
 LEFT OUTER JOIN doclstmst m ON m.doc_gubn = @doc_gubn AND m.dp_date >= @date_from AND m.dp_date <= @date_to
  AND ISNULL(m.last_id, '') LIKE @uid AND (
   (c.state_code = '1' AND m.proc_state <> 'D' AND m.dockey NOT IN
     (SELECT n.dockey FROM ntstaxinvoice n WHERE n.dockey IS NOT NULL AND n.issue_id BETWEEN @d1 AND @d2))
   OR (c.state_code = '2' AND m.dockey IN
     (SELECT n.dockey FROM ntstaxinvoice n WHERE n.issue_id BETWEEN @d1 AND @d2 AND n.return_state IN ('1','2')))
   OR (c.state_code = '3' AND m.dockey IN (SELECT n.dockey FROM ntstaxinvoice n
     WHERE n.issue_id BETWEEN @d1 AND @d2 AND n.return_state = '3' AND n.failreson_statuscode <> 'SUC001'))
   OR (c.state_code = '4' AND m.dockey IN (SELECT n.dockey FROM ntstaxinvoice n
     WHERE n.issue_id BETWEEN @d1 AND @d2 AND n.return_state = '3' AND n.failreson_statuscode = 'SUC001'))
   OR (c.state_code = '5' AND m.proc_state <> 'D'))
 GROUP BY c.state_code, c.state_name
 ORDER BY c.state_code
END
