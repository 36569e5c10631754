CREATE PROCEDURE dbo.spTaxBillSalesSummary
 @date_from varchar(10), @date_to varchar(10), @user_id varchar(50), @doc_gubn varchar(1)
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @uid varchar(50)
 IF ISNULL(@doc_gubn, '') = '' SET @doc_gubn = '1'
 IF ISNULL(@date_from, '') = '' SET @date_from = '0000.00.00'
 IF ISNULL(@date_to, '') = '' SET @date_to = '9999.12.31'
 SET @uid = CASE WHEN ISNULL(@user_id, '') = '' THEN '%' ELSE @user_id END
 SELECT 'SALES' AS summary_gubn, @doc_gubn AS doc_gubn, c.state_code, c.state_name,
  COUNT(m.dockey) AS doc_cnt, ISNULL(SUM(m.svc_amt), 0) AS svc_amt, ISNULL(SUM(m.tax_amt), 0) AS tax_amt, ISNULL(SUM(m.tot_amt), 0) AS tot_amt
 FROM (SELECT '11' AS state_code, N'미발행' AS state_name UNION ALL SELECT '12', N'미열람' UNION ALL SELECT '13', N'수신문서'
  UNION ALL SELECT '14', N'승인' UNION ALL SELECT '15', N'반려' UNION ALL SELECT '16', N'전체문서'
  UNION ALL SELECT '21', N'대기중' UNION ALL SELECT '22', N'대기승인' UNION ALL SELECT '23', N'대기반려'
  UNION ALL SELECT '24', N'대기문서' UNION ALL SELECT '31', N'전체') c
 LEFT OUTER JOIN doclstmst m ON m.doc_gubn = @doc_gubn AND m.dp_date >= @date_from AND m.dp_date <= @date_to
  AND ISNULL(m.last_id, '') LIKE @uid AND (
   (c.state_code = '11' AND m.proc_state = 'W' AND m.read_state IN ('0','1'))
   OR (c.state_code = '12' AND m.proc_state = 'S' AND m.read_state = '0')
   OR (c.state_code = '13' AND m.proc_state = 'S' AND m.read_state IN ('0','1'))
   OR (c.state_code = '14' AND m.proc_state = 'O' AND m.read_state IN ('0','1'))
   OR (c.state_code = '15' AND m.proc_state = 'F' AND m.read_state IN ('0','1'))
   OR (c.state_code IN ('16','31') AND m.proc_state IN ('W','S','O','F') AND m.read_state IN ('0','1'))
   OR (c.state_code = '21' AND m.proc_state = 'S' AND m.read_state = '2')
   OR (c.state_code = '22' AND m.proc_state = 'O' AND m.read_state = '2')
   OR (c.state_code = '23' AND m.proc_state = 'F' AND m.read_state = '2')
   OR (c.state_code IN ('24','31') AND m.proc_state IN ('S','O','F') AND m.read_state = '2'))
 GROUP BY c.state_code, c.state_name
 ORDER BY c.state_code
END
