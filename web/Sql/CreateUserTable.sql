CREATE TABLE doclstmst (
 dockey int IDENTITY(1,1) NOT NULL PRIMARY KEY,
 gkey int NULL, pkey int NULL,
 wtime datetime NULL DEFAULT GETDATE(), stime datetime NULL, dtime datetime NULL,
 first_rtime datetime NULL, last_rtime datetime NULL, last_ptime datetime NULL, last_time datetime NULL,
 doc_gubn varchar(1) NULL DEFAULT '1', ask_gubn varchar(1) NULL, surtax_gubn varchar(1) NULL DEFAULT '1',
 doc_state varchar(1) NULL DEFAULT 'N', proc_state varchar(1) NULL DEFAULT 'W',
 read_state varchar(1) NULL DEFAULT '0', print_state varchar(1) NULL DEFAULT '0',
 dp_date varchar(10) NULL, kwon varchar(10) NULL, ho varchar(10) NULL, bill_no varchar(100) NULL,
 regist_no varchar(20) NULL, jong_mng_no varchar(10) NULL, firm_name nvarchar(200) NULL, owner_name nvarchar(100) NULL,
 bupin_no varchar(20) NULL, zip_no varchar(10) NULL, addr nvarchar(300) NULL, upte nvarchar(200) NULL, jongmok nvarchar(200) NULL,
 provider_regist_no varchar(20) NULL, provider_jong_mng_no varchar(10) NULL, provider_firm_name nvarchar(200) NULL,
 provider_owner_name nvarchar(100) NULL, provider_zip_no varchar(10) NULL, provider_addr nvarchar(300) NULL,
 provider_upte nvarchar(200) NULL, provider_jongmok nvarchar(200) NULL, provider_bupin_no varchar(20) NULL,
 consignor_bupin_no varchar(20) NULL, consignor_taxasp_email varchar(100) NULL,
 svc_amt bigint NULL, tax_amt bigint NULL, tot_amt bigint NULL,
 cash_amt bigint NULL, check_amt bigint NULL, bill_amt bigint NULL, credit_amt bigint NULL,
 payable_amt bigint NULL, paid_amt bigint NULL, unpaid_amt bigint NULL,
 detail nvarchar(1000) NULL, remark nvarchar(1000) NULL,
 memo nvarchar(2000) NULL, mng_memo nvarchar(2000) NULL, okfail_memo nvarchar(2000) NULL,
 mng_name nvarchar(50) NULL, mng_tel varchar(30) NULL, mng_htel varchar(30) NULL, mng_email varchar(100) NULL,
 mng_name2 nvarchar(50) NULL, mng_tel2 varchar(30) NULL, mng_htel2 varchar(30) NULL, mng_email2 varchar(100) NULL,
 mng_selgubn varchar(1) NULL DEFAULT '1', taxasp_email varchar(100) NULL,
 ntstax_groupkey int NULL, ntstax_pairkey int NULL, ntstax_doctype varchar(1) NULL DEFAULT '1',
 modcause_gubn varchar(2) NULL, apireq_gubn varchar(1) NULL,
 issue_id varchar(24) NULL, org_issue_id varchar(24) NULL, cnsgn_gubn varchar(1) NULL DEFAULT '0',
 reverse_sinch_no varchar(6) NULL, reverse_dockey int NULL, cnsgn_sinch_no varchar(6) NULL, cnsgn_dockey int NULL,
 sendkey varchar(50) NULL, sendkey_gen_count int NULL DEFAULT 0, stamp_id varchar(20) NULL DEFAULT '0',
 accountdata text NULL, confirmkey text NULL, signature text NULL, last_id varchar(50) NULL
);
CREATE TABLE buydoclstmst (
 dockey int IDENTITY(1,1) NOT NULL PRIMARY KEY,
 gkey int NULL, pkey int NULL,
 wtime datetime NULL DEFAULT GETDATE(), stime datetime NULL, dtime datetime NULL,
 first_rtime datetime NULL, last_rtime datetime NULL, last_ptime datetime NULL, last_time datetime NULL,
 doc_gubn varchar(1) NULL DEFAULT '1', ask_gubn varchar(1) NULL, surtax_gubn varchar(1) NULL DEFAULT '1',
 doc_state varchar(1) NULL DEFAULT 'N', proc_state varchar(1) NULL DEFAULT 'W',
 read_state varchar(1) NULL DEFAULT '0', print_state varchar(1) NULL DEFAULT '0',
 dp_date varchar(10) NULL, kwon varchar(10) NULL, ho varchar(10) NULL, bill_no varchar(100) NULL,
 regist_no varchar(20) NULL, jong_mng_no varchar(10) NULL, firm_name nvarchar(200) NULL, owner_name nvarchar(100) NULL,
 bupin_no varchar(20) NULL, zip_no varchar(10) NULL, addr nvarchar(300) NULL, upte nvarchar(200) NULL, jongmok nvarchar(200) NULL,
 provider_regist_no varchar(20) NULL, provider_jong_mng_no varchar(10) NULL, provider_firm_name nvarchar(200) NULL,
 provider_owner_name nvarchar(100) NULL, provider_zip_no varchar(10) NULL, provider_addr nvarchar(300) NULL,
 provider_upte nvarchar(200) NULL, provider_jongmok nvarchar(200) NULL, provider_bupin_no varchar(20) NULL,
 consignor_bupin_no varchar(20) NULL, consignor_taxasp_email varchar(100) NULL,
 svc_amt bigint NULL, tax_amt bigint NULL, tot_amt bigint NULL,
 cash_amt bigint NULL, check_amt bigint NULL, bill_amt bigint NULL, credit_amt bigint NULL,
 payable_amt bigint NULL, paid_amt bigint NULL, unpaid_amt bigint NULL,
 detail nvarchar(1000) NULL, remark nvarchar(1000) NULL,
 memo nvarchar(2000) NULL, mng_memo nvarchar(2000) NULL, okfail_memo nvarchar(2000) NULL,
 mng_name nvarchar(50) NULL, mng_tel varchar(30) NULL, mng_htel varchar(30) NULL, mng_email varchar(100) NULL,
 mng_name2 nvarchar(50) NULL, mng_tel2 varchar(30) NULL, mng_htel2 varchar(30) NULL, mng_email2 varchar(100) NULL,
 mng_selgubn varchar(1) NULL DEFAULT '1', taxasp_email varchar(100) NULL,
 ntstax_groupkey int NULL, ntstax_pairkey int NULL, ntstax_doctype varchar(1) NULL DEFAULT '1',
 modcause_gubn varchar(2) NULL, apireq_gubn varchar(1) NULL,
 issue_id varchar(24) NULL, org_issue_id varchar(24) NULL,
 reverse_sinch_no varchar(6) NULL, reverse_dockey int NULL, cnsgn_sinch_no varchar(6) NULL, cnsgn_dockey int NULL,
 sendkey varchar(50) NULL, sendkey_gen_count int NULL DEFAULT 0, stamp_id varchar(20) NULL DEFAULT '0',
 accountdata text NULL, confirmkey text NULL, signature text NULL, last_id varchar(50) NULL);
CREATE TABLE doclstslv (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
 dockey int NOT NULL, month varchar(2) NULL, day varchar(2) NULL,
 item nvarchar(200) NULL, detail nvarchar(200) NULL, quantity decimal(18,2) NULL, price decimal(18,2) NULL,
 svc_amt bigint NULL, tax_amt bigint NULL, rmk nvarchar(200) NULL);
CREATE TABLE buydoclstslv (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
 dockey int NOT NULL, month varchar(2) NULL, day varchar(2) NULL,
 item nvarchar(200) NULL, detail nvarchar(200) NULL, quantity decimal(18,2) NULL, price decimal(18,2) NULL,
 svc_amt bigint NULL, tax_amt bigint NULL, rmk nvarchar(200) NULL);
CREATE TABLE ntstaxinvoice (
 issue_id varchar(24) NOT NULL, dockey int NULL, ntstax_doctype varchar(1) NULL, create_time datetime NULL DEFAULT GETDATE(),
 procresult_time datetime NULL, refsubmit_id varchar(50) NULL, receipt_id varchar(50) NULL, ntsrespon_time varchar(50) NULL,
 return_state varchar(1) NULL, process_statuscode varchar(10) NULL, failreson_statuscode varchar(10) NULL);
CREATE TABLE buyntstaxinvoice (
 issue_id varchar(24) NOT NULL, dockey int NULL, ntstax_doctype varchar(1) NULL, create_time datetime NULL DEFAULT GETDATE(),
 procresult_time datetime NULL, refsubmit_id varchar(50) NULL, receipt_id varchar(50) NULL, ntsrespon_time varchar(50) NULL,
 return_state varchar(1) NULL, process_statuscode varchar(10) NULL, failreson_statuscode varchar(10) NULL);
CREATE TABLE ntstaxinvoicehistory (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, del_time datetime NULL DEFAULT GETDATE(),
 issue_id varchar(24) NOT NULL, dockey int NULL, ntstax_doctype varchar(1) NULL, create_time datetime NULL DEFAULT GETDATE(),
 procresult_time datetime NULL, refsubmit_id varchar(50) NULL, receipt_id varchar(50) NULL, ntsrespon_time varchar(50) NULL,
 return_state varchar(1) NULL, process_statuscode varchar(10) NULL, failreson_statuscode varchar(10) NULL);
CREATE TABLE consignorinfo (
 cid int IDENTITY(1,1) NOT NULL PRIMARY KEY, dockey int NOT NULL,
 consignor_regist_no varchar(20) NULL, consignor_jong_mng_no varchar(10) NULL, consignor_firm_name nvarchar(200) NULL,
 consignor_owner_name nvarchar(100) NULL, consignor_zip_no varchar(10) NULL, consignor_addr nvarchar(300) NULL,
 consignor_upte nvarchar(200) NULL, consignor_jongmok nvarchar(200) NULL,
 consignor_mng_name nvarchar(50) NULL, consignor_mng_tel varchar(30) NULL, consignor_mng_htel varchar(30) NULL, consignor_mng_email varchar(100) NULL,
 consignor_mng_name2 nvarchar(50) NULL, consignor_mng_tel2 varchar(30) NULL, consignor_mng_htel2 varchar(30) NULL, consignor_mng_email2 varchar(100) NULL,
 consignor_mng_selgubn varchar(1) NULL DEFAULT '1', consignor_rmk nvarchar(500) NULL,
 consignor_bupin_no varchar(20) NULL, consignor_taxasp_email varchar(100) NULL);
CREATE TABLE buyconsignorinfo (
 cid int IDENTITY(1,1) NOT NULL PRIMARY KEY, dockey int NOT NULL,
 consignor_regist_no varchar(20) NULL, consignor_jong_mng_no varchar(10) NULL, consignor_firm_name nvarchar(200) NULL,
 consignor_owner_name nvarchar(100) NULL, consignor_zip_no varchar(10) NULL, consignor_addr nvarchar(300) NULL,
 consignor_upte nvarchar(200) NULL, consignor_jongmok nvarchar(200) NULL,
 consignor_mng_name nvarchar(50) NULL, consignor_mng_tel varchar(30) NULL, consignor_mng_htel varchar(30) NULL, consignor_mng_email varchar(100) NULL,
 consignor_mng_name2 nvarchar(50) NULL, consignor_mng_tel2 varchar(30) NULL, consignor_mng_htel2 varchar(30) NULL, consignor_mng_email2 varchar(100) NULL,
 consignor_mng_selgubn varchar(1) NULL DEFAULT '1', consignor_rmk nvarchar(500) NULL,
 consignor_bupin_no varchar(20) NULL, consignor_taxasp_email varchar(100) NULL);
CREATE TABLE attachfile (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, buy_gubn varchar(1) NULL DEFAULT '0', dockey int NULL,
 filename nvarchar(300) NULL, acc_key varchar(100) NULL, ctime datetime NULL DEFAULT GETDATE());
CREATE TABLE customer (
 cid int IDENTITY(1,1) NOT NULL PRIMARY KEY,
 firm_name nvarchar(200) NULL, regist_no varchar(20) NULL, jong_mng_no varchar(10) NULL, owner_name nvarchar(100) NULL, bupin_no varchar(20) NULL,
 zip_no varchar(10) NULL, addr nvarchar(300) NULL, upte nvarchar(200) NULL, jongmok nvarchar(200) NULL,
 mng_name nvarchar(50) NULL, mng_tel varchar(30) NULL, mng_htel varchar(30) NULL, mng_email varchar(100) NULL,
 mng_name2 nvarchar(50) NULL, mng_tel2 varchar(30) NULL, mng_htel2 varchar(30) NULL, mng_email2 varchar(100) NULL,
 taxasp_email varchar(100) NULL, rmk nvarchar(500) NULL, ctime datetime NULL DEFAULT GETDATE(), utime datetime NULL);
CREATE TABLE item (
 tid int IDENTITY(1,1) NOT NULL PRIMARY KEY, item nvarchar(200) NULL, detail nvarchar(200) NULL, price decimal(18,2) NULL,
 rmk nvarchar(500) NULL, ctime datetime NULL DEFAULT GETDATE(), utime datetime NULL);
CREATE TABLE stamp (
 stamp_id int IDENTITY(1,1) NOT NULL PRIMARY KEY, stamp text NULL, fsize int NULL, ctime datetime NULL DEFAULT GETDATE());
CREATE TABLE sendtaxlog (
 sid int IDENTITY(1,1) NOT NULL PRIMARY KEY, stime datetime NULL DEFAULT GETDATE(), send_state varchar(1) NULL, proc_msg nvarchar(1000) NULL,
 doc_key int NULL, dockey int NULL, doc_gubn varchar(1) NULL, proc_state varchar(1) NULL, item nvarchar(200) NULL, dp_date varchar(10) NULL,
 regist_no varchar(20) NULL, firm_name nvarchar(200) NULL, tot_amt bigint NULL, mng_name nvarchar(50) NULL, mng_htel varchar(30) NULL,
 mng_email varchar(100) NULL, send_mng_id varchar(50) NULL, send_mng_name nvarchar(50) NULL, send_mng_dept nvarchar(100) NULL, sendsms_yn varchar(1) NULL);
CREATE TABLE option_config (
 sinch_no varchar(6) NULL, mngid varchar(50) NULL, cmd varchar(50) NULL, msg nvarchar(2000) NULL, used varchar(1) NULL);
