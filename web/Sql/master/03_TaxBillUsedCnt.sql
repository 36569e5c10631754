CREATE FUNCTION dbo.TaxBillUsedCnt (@sinch_no varchar(20))
RETURNS int
AS
BEGIN
 DECLARE @cnt int
 SET @cnt = (SELECT SUM(ISNULL(used_volume, 0)) FROM sinchslv WHERE sinch_no = @sinch_no AND svctype_code = '1')
 RETURN ISNULL(@cnt, 0)
END
