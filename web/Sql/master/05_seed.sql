-- envset.system_code ALR001: mst_key = MD5(UTF-16LE 'AlriLia'+system_code) = E05D44D6456871C8C66756B8A6A346A9
INSERT INTO svrinfo (svr_code, svr_name, svr_ip, svr_port, login_id, login_pwd, db_datafile_path, db_logfile_path)
 VALUES ('S01', N'로컬 DB 서버', '127.0.0.1', '1433', 'alrilia', 'alrilia', 'D:\MSSQL\DATA\', 'D:\MSSQL\LOG\');
INSERT INTO envset (logo_filename, logo_url, copyright, copyright_url, corp_name, owner_name, corp_addr, corp_tel, corp_email, corp_fax, svr_code, system_code, system_code_smsyn)
 VALUES ('logo.gif', 'http://localhost:8080/Api/images/logo.gif', N'Copyright (c) 다이렉트빌. All rights reserved.', 'http://localhost:8080/Api/',
  N'(주)다이렉트빌', N'홍길동', N'서울특별시 중구 세종대로 110', '02-1234-5678', 'help@billing.example', '02-1234-5679', 'S01', 'ALR001', 'Y');
INSERT INTO setcustom (admin_id, admin_pwd, sender_mail, sender_name, sysrecv_mail, tm_sender_email, tm_sender_name)
 VALUES ('admin', 'admin1234', 'noreply@billing.example', N'다이렉트빌', 'admin@billing.example', 'noreply@billing.example', N'다이렉트빌');
INSERT INTO svcunitmst (svcunit_code, svcunit_name, svctype_code, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume, offer_mrate_volume_amt, base_amt)
 VALUES (101, N'전자세금계산서 무료체험 10건', '1', '3', 0, 0, 10, 0, 0, 0, 0);
INSERT INTO svcunitmst (svcunit_code, svcunit_name, svctype_code, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume, offer_mrate_volume_amt, base_amt)
 VALUES (102, N'전자세금계산서 100건 충전', '1', '2', 0, 0, 100, 20000, 0, 0, 0);
INSERT INTO svcunitmst (svcunit_code, svcunit_name, svctype_code, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume, offer_mrate_volume_amt, base_amt)
 VALUES (201, N'전자세금계산서 연간이용 1,200건', '1', '1', 12, 120000, 1200, 0, 0, 0, 0);
INSERT INTO svcunitmst (svcunit_code, svcunit_name, svctype_code, tariff_method, offer_months, offer_months_amt, offer_volume, offer_volume_amt, offer_mrate_volume, offer_mrate_volume_amt, base_amt)
 VALUES (301, N'SMS 500건 충전', '2', '2', 0, 0, 500, 10000, 0, 0, 0);
INSERT INTO packagemst (pack_code, pack_name, inst_amt, use_yn) VALUES (1, N'무료체험', 0, 'Y');
INSERT INTO packagemst (pack_code, pack_name, inst_amt, use_yn) VALUES (2, N'충전형', 0, 'Y');
INSERT INTO packagemst (pack_code, pack_name, inst_amt, use_yn) VALUES (3, N'연간형', 0, 'Y');
INSERT INTO packagemst (pack_code, pack_name, inst_amt, use_yn) VALUES (9, N'SMS 부가서비스', 0, 'Y');
INSERT INTO packageslv (pack_code, svcunit_code) VALUES (1, 101);
INSERT INTO packageslv (pack_code, svcunit_code) VALUES (2, 102);
INSERT INTO packageslv (pack_code, svcunit_code) VALUES (3, 201);
INSERT INTO packageslv (pack_code, svcunit_code) VALUES (9, 301);
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('01', N'회원 아이디/비밀번호 안내', N'회원',
 N'[다이렉트빌] {bupin_name} 회원님의 로그인 정보입니다.',
 N'<html><body><p>{bupin_name} 회원님, 안녕하세요.</p><p>요청하신 로그인 정보를 알려 드립니다.</p><p>아이디: {mem_id}<br>비밀번호: {mem_pwd}</p><p>다이렉트빌</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('02', N'관리자 계정 안내', N'서비스 관리자',
 N'[다이렉트빌] {mng_name}님의 관리자 계정 정보입니다.',
 N'<html><body><p>{mng_name}님, 안녕하세요.</p><p>요청하신 서비스 관리자 계정 정보를 알려 드립니다.</p><p>관리자 아이디: {mng_id}<br>비밀번호: {mng_pwd}</p><p>다이렉트빌</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('03', N'회원가입 환영', N'회원',
 N'[다이렉트빌] {bupin_name} 회원님, 가입을 환영합니다.',
 N'<html><body><p>{bupin_name} 회원님, 다이렉트빌 회원이 되신 것을 환영합니다.</p><p>아이디: {mem_id}<br>비밀번호: {mem_pwd}</p><p>전자세금계산서 서비스를 신청하시면 바로 이용하실 수 있습니다.</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('04', N'회원탈퇴 안내', N'회원',
 N'[다이렉트빌] {bupin_name} 회원님의 탈퇴가 처리되었습니다.',
 N'<html><body><p>{bupin_name} 회원님({mem_id})의 회원탈퇴가 처리되었습니다.</p><p>그동안 다이렉트빌을 이용해 주셔서 감사합니다.</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('05', N'서비스 신청 완료', N'서비스 관리자',
 N'[다이렉트빌] {mng_name}님, {pack_name} 서비스 신청이 완료되었습니다.',
 N'<html><body><p>{mng_name}님, 서비스 신청이 완료되었습니다.</p><p>패키지: {pack_name}<br>서비스유닛: {svcunit_name}<br>이용종료일: {end_date}<br>잔여건수: {remand_cnt}건</p><p>관리자 아이디: {mng_id}<br>비밀번호: {mng_pwd}</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('06', N'서비스 해지 안내', N'서비스 관리자',
 N'[다이렉트빌] {mng_name}님, {pack_name} 서비스가 해지되었습니다.',
 N'<html><body><p>{mng_name}님, 신청하신 서비스가 해지되었습니다.</p><p>패키지: {pack_name}<br>서비스유닛: {svcunit_name}</p><p>그동안 이용해 주셔서 감사합니다.</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('07', N'서비스 만료 예정 안내', N'서비스 관리자',
 N'[다이렉트빌] {pack_name} 서비스가 {expire_date}에 만료될 예정입니다.',
 N'<html><body><p>{mng_name}님, 이용 중인 서비스가 곧 만료됩니다.</p><p>패키지: {pack_name}<br>서비스유닛: {svcunit_name}<br>만료일: {expire_date}</p><p>계속 이용하시려면 서비스를 연장해 주십시오.</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('08', N'서비스 만료 안내', N'서비스 관리자',
 N'[다이렉트빌] {pack_name} 서비스가 {expire_date}에 만료되었습니다.',
 N'<html><body><p>{mng_name}님, 이용 중이던 서비스가 만료되었습니다.</p><p>패키지: {pack_name}<br>서비스유닛: {svcunit_name}<br>만료일: {expire_date}</p><p>서비스를 연장하시면 다시 이용하실 수 있습니다.</p></body></html>');
INSERT INTO mail_template (mail_class, mail_class_name, recv_name, mail_subject, mail_content) VALUES ('09', N'이용요금 청구', N'청구서 수신자',
 N'[다이렉트빌] {pack_name} {svcunit_name} 이용요금 청구서 ({startend_date})',
 N'<html><body><p>이용요금을 다음과 같이 청구합니다.</p><table border="1"><tr><td>패키지</td><td>{pack_name}</td></tr><tr><td>서비스유닛</td><td>{svcunit_name}</td></tr><tr><td>이용기간</td><td>{startend_date}</td></tr><tr><td>기본료</td><td>{base_amt}원</td></tr><tr><td>건별 제공건수</td><td>{offer_mrate_volume}건</td></tr><tr><td>건별 요금</td><td>{offer_mrate_volume_amt}원</td></tr><tr><td>사용건수</td><td>{used_volume}건</td></tr><tr><td>청구금액</td><td>{pay_amt}원</td></tr><tr><td>결제일</td><td>{pay_date}</td></tr></table></body></html>');
-- 읽기 전용 계정 (설정항목 ApiDbSelectOnlyId): _service.aspx ADDSELUSER 등이 고객 DB 에 이 로그인의 사용자를 만든다.
CREATE LOGIN alrilia_reader WITH PASSWORD = 'Reader#2024';
