CREATE PROCEDURE dbo.spDiscountTaxVolume
 @sinch_no varchar(20), @count int, @remark nvarchar(500)
AS
BEGIN
 SET NOCOUNT ON
 DECLARE @remand int, @left int, @sid int, @avail int, @take int
 SET @remand = ISNULL((SELECT SUM(ISNULL(sinch_volume, 0) - ISNULL(used_volume, 0)) FROM sinchslv
  WHERE sinch_no = @sinch_no AND svctype_code = '1' AND ISNULL(pay_state, '2') <> '1'), 0)
 IF @count IS NULL OR @count < 1
 BEGIN
  SELECT 'invalid' AS result
  RETURN 3
 END
 IF @remand <= 0
 BEGIN
  INSERT INTO sinchvolumelog (sinch_no, use_count, remand_cnt, result, remark) VALUES (@sinch_no, @count, @remand, 'empty', @remark)
  SELECT 'empty' AS result
  RETURN 1
 END
 IF @remand < @count
 BEGIN
  INSERT INTO sinchvolumelog (sinch_no, use_count, remand_cnt, result, remark) VALUES (@sinch_no, @count, @remand, 'deficient', @remark)
  SELECT 'deficient' AS result
  RETURN 2
 END
 SET @left = @count
 SET @sid = 0
 WHILE @left > 0 AND @sid IS NOT NULL
 BEGIN
  SET @sid = (SELECT TOP 1 sid FROM sinchslv
   WHERE sinch_no = @sinch_no AND svctype_code = '1' AND ISNULL(pay_state, '2') <> '1'
    AND ISNULL(sinch_volume, 0) - ISNULL(used_volume, 0) > 0
   ORDER BY sinch_time, sid)
  IF @sid IS NOT NULL
  BEGIN
   SET @avail = (SELECT ISNULL(sinch_volume, 0) - ISNULL(used_volume, 0) FROM sinchslv WHERE sid = @sid)
   SET @take = CASE WHEN @avail < @left THEN @avail ELSE @left END
   UPDATE sinchslv SET used_volume = ISNULL(used_volume, 0) + @take WHERE sid = @sid
   SET @left = @left - @take
  END
 END
 INSERT INTO sinchvolumelog (sinch_no, use_count, remand_cnt, result, remark) VALUES (@sinch_no, @count, @remand - @count, 'success', @remark)
 SELECT 'success' AS result
 RETURN 0
END
