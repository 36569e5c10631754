CREATE TABLE envset (
 logo_filename varchar(200) NULL, logo_url varchar(300) NULL, copyright nvarchar(200) NULL, copyright_url varchar(300) NULL,
 corp_name nvarchar(100) NULL, owner_name nvarchar(50) NULL, corp_addr nvarchar(300) NULL, corp_tel varchar(30) NULL,
 corp_email varchar(100) NULL, corp_fax varchar(30) NULL, svr_code varchar(10) NULL,
 system_code varchar(20) NULL, system_code_smsyn varchar(1) NULL DEFAULT 'N'
);
CREATE TABLE svrinfo (
 svr_code varchar(10) NOT NULL PRIMARY KEY, svr_name nvarchar(100) NULL, svr_ip varchar(100) NULL, svr_port varchar(10) NULL,
 login_id varchar(50) NULL, login_pwd varchar(100) NULL, db_datafile_path varchar(300) NULL, db_logfile_path varchar(300) NULL
);
CREATE TABLE setcustom (
 admin_id varchar(50) NULL, admin_pwd varchar(100) NULL, sender_mail varchar(100) NULL, sender_name nvarchar(100) NULL,
 sysrecv_mail varchar(100) NULL, tm_sender_email varchar(100) NULL, tm_sender_name nvarchar(100) NULL
);
CREATE TABLE meminfo (
 mem_no int IDENTITY(1,1) NOT NULL PRIMARY KEY, mem_id varchar(50) NULL, mem_pwd varchar(100) NULL, mem_name nvarchar(50) NULL,
 mem_saup_no varchar(20) NULL, mem_owner_name nvarchar(100) NULL, mem_bupin_name nvarchar(200) NULL, mem_bupin_no varchar(20) NULL,
 mem_upte nvarchar(200) NULL, mem_jongmok nvarchar(200) NULL, mem_zip_no varchar(10) NULL, mem_zip_addr nvarchar(300) NULL,
 mem_tel varchar(30) NULL, mem_htel varchar(30) NULL, mem_fax varchar(30) NULL, mem_email varchar(100) NULL,
 bill_prt_yn varchar(1) NULL DEFAULT 'N', join_time datetime NULL DEFAULT GETDATE(),
 pend_date varchar(10) NULL DEFAULT '', end_date varchar(10) NULL DEFAULT '', end_yn varchar(1) NULL DEFAULT 'N'
);
CREATE TABLE packagemst (
 pack_code int NOT NULL PRIMARY KEY, pack_name nvarchar(100) NULL, inst_amt bigint NULL DEFAULT 0,
 use_yn varchar(1) NULL DEFAULT 'Y', reg_date datetime NULL DEFAULT GETDATE()
);
CREATE TABLE packageslv (
 pack_code int NOT NULL, svcunit_code int NOT NULL, PRIMARY KEY (pack_code, svcunit_code)
);
CREATE TABLE svcunitmst (
 svcunit_code int NOT NULL PRIMARY KEY, svcunit_name nvarchar(100) NULL, svctype_code varchar(1) NULL DEFAULT '1',
 tariff_method varchar(1) NULL, offer_months int NULL DEFAULT 0, offer_months_amt bigint NULL DEFAULT 0,
 offer_volume int NULL DEFAULT 0, offer_volume_amt bigint NULL DEFAULT 0,
 offer_mrate_volume int NULL DEFAULT 0, offer_mrate_volume_amt bigint NULL DEFAULT 0, base_amt bigint NULL DEFAULT 0
);
CREATE TABLE sinchmst (
 sinch_no varchar(6) NOT NULL PRIMARY KEY, mem_no int NULL, sinch_time datetime NULL DEFAULT GETDATE(),
 start_date varchar(10) NULL DEFAULT '', end_date varchar(10) NULL DEFAULT '', first_date varchar(10) NULL DEFAULT '',
 close_date varchar(10) NULL DEFAULT '', pack_code int NULL, tariff_method varchar(1) NULL, saup_no varchar(20) NULL,
 mng_id varchar(50) NULL, mng_pwd varchar(100) NULL, mng_name nvarchar(50) NULL, mng_dept nvarchar(100) NULL,
 mng_tel varchar(30) NULL, mng_htel varchar(30) NULL, mng_fax varchar(30) NULL, mng_email varchar(100) NULL,
 rct_name nvarchar(50) NULL, rct_email varchar(100) NULL, rct_tel varchar(30) NULL,
 pay_state varchar(1) NULL DEFAULT '1', curr_state varchar(1) NULL DEFAULT '1',
 host_ip varchar(100) NULL, auth_id varchar(100) NULL, svr_code varchar(10) NULL, svc_key varchar(50) NULL,
 sms_svc_no varchar(20) NULL, sms_key varchar(50) NULL, bill_recv_mode_yn varchar(1) NULL,
 pclose_time datetime NULL, pclose_ip varchar(50) NULL, auto_extend_yn varchar(1) NULL DEFAULT 'N', cardpay_authkey varchar(200) NULL
);
CREATE TABLE sinchslv (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, sinch_no varchar(6) NOT NULL, svcunit_code int NULL, svcunit_name nvarchar(100) NULL,
 svctype_code varchar(1) NULL DEFAULT '1', tariff_method varchar(1) NULL, offer_months int NULL DEFAULT 0, offer_months_amt bigint NULL DEFAULT 0,
 sinch_volume int NULL DEFAULT 0, sinch_volume_amt bigint NULL DEFAULT 0, used_volume int NULL DEFAULT 0,
 sinch_date varchar(10) NULL, sinch_time datetime NULL DEFAULT GETDATE(), pay_state varchar(1) NULL DEFAULT '2', rmk nvarchar(200) NULL,
 base_amt bigint NULL DEFAULT 0, offer_mrate_volume int NULL DEFAULT 0, offer_mrate_volume_amt bigint NULL DEFAULT 0
);
CREATE TABLE sinchvolumelog (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, sinch_no varchar(6) NOT NULL, use_count int NULL, remand_cnt int NULL,
 result varchar(20) NULL, remark nvarchar(500) NULL, log_time datetime NULL DEFAULT GETDATE()
);
CREATE TABLE sinchsetinfo (
 sinch_no varchar(6) NOT NULL PRIMARY KEY, tm_refer_email varchar(500) NULL, tm_sender_email varchar(100) NULL,
 tm_sender_name nvarchar(100) NULL, apidoc_modify_yn varchar(1) NULL DEFAULT 'Y'
);
CREATE TABLE bizinf (
 sinch_no varchar(6) NOT NULL, saup_no varchar(20) NULL, owner_name nvarchar(100) NULL, bupin_name nvarchar(200) NULL,
 bupin_no varchar(20) NULL, zip_no varchar(10) NULL, zip_addr nvarchar(300) NULL, upte nvarchar(200) NULL, jongmok nvarchar(200) NULL,
 saup_gubn varchar(1) NULL, jong_mng_no varchar(10) NULL, remark nvarchar(500) NULL
);
CREATE TABLE accountinfo (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, sinch_no varchar(6) NOT NULL, mng_id varchar(50) NULL, mng_name nvarchar(50) NULL,
 mng_pwd varchar(100) NULL, mng_gubn varchar(1) NULL DEFAULT '1', mng_dept nvarchar(100) NULL, mng_tel varchar(30) NULL,
 mng_htel varchar(30) NULL, mng_email varchar(100) NULL, auto_mail varchar(1) NULL DEFAULT 'N', reg_time datetime NULL DEFAULT GETDATE()
);
CREATE TABLE sinchpaymst (
 paysid int IDENTITY(1,1) NOT NULL PRIMARY KEY, mem_no int NULL, sinch_no varchar(6) NULL,
 order_name nvarchar(50) NULL, order_tel varchar(30) NULL, order_email varchar(100) NULL, order_htel varchar(30) NULL,
 pay_yymm varchar(7) NULL, pay_method varchar(1) NULL, paysinch_gubn varchar(2) NULL, proc_state varchar(2) NULL,
 card_no varchar(50) NULL, card_quota_term varchar(10) NULL, card_ok_no varchar(50) NULL, pay_date varchar(10) NULL,
 pgorder_no varchar(100) NULL, pgtran_no varchar(100) NULL, order_time datetime NULL DEFAULT GETDATE(),
 use_amt bigint NULL DEFAULT 0, inst_amt bigint NULL DEFAULT 0, pay_amt bigint NULL DEFAULT 0
);
CREATE TABLE sinchpayslv (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, paysid int NOT NULL, svcunit_code int NULL, svcunit_name nvarchar(100) NULL,
 tariff_method varchar(1) NULL, offer_months int NULL, offer_months_amt bigint NULL, sinch_volume int NULL,
 sinch_volume_amt bigint NULL, rmk nvarchar(200) NULL
);
CREATE TABLE sinchlog (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, sinch_time datetime NULL DEFAULT GETDATE(), sinch_no varchar(6) NULL,
 sinch_gubn varchar(1) NULL, start_date varchar(10) NULL, end_date varchar(10) NULL, before_pack_code int NULL, after_pack_code int NULL
);
CREATE TABLE mail_template (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, mail_class varchar(2) NOT NULL, mail_class_name nvarchar(100) NULL,
 recv_name nvarchar(50) NULL, mail_subject nvarchar(300) NULL, mail_content text NULL
);
