using DRABETRO.CommonLibrary;
using System.Web;
using System.Xml.Linq;

namespace DRABETRO.AlriLia.ClassLibrary
{
    //사용자DB정보 구조체
    public struct UserDbInfo
    {
        public string UserDbServer;
        public string UserDbPort;
        public string UserDbName;
        public string UserDbUser;       // 사용자DB 접속ID
        public string UserDbPwd;        // 사용자DB 접속Password
        public string ServerName;       // 서버명
        public string DataFilePath;     // 데이타화일위치
        public string LogFilePath;      // 로그화일위치
    }

    //사용자정보 구조체
    public struct UserInfo
    {
        public string SinchNo;          // 사업자번호
        public string SaupNo;           // 사업자번호
        public string MemberNo;         // 사용자ID
        public string PackageCode;      // 패키지 코드
        public string MngName;          // 관리자명
        public string MngTel;           // 관리자전화
        public string MngFax;           // 관리자Fax
        public string MngHtel;          // 관리자핸드폰
        public string MngEmail;         // 관리자Email
        public string OwnerName;        // 대표자명
        public string BupinName;        // 회사명
        public string BupinNo;          // 법인등록번호
        public string ZipNo;            // 우편번호
        public string ZipAddr;          // 회사주소
        public string Upte;             // 업태
        public string Jongmok;          // 종목
		public string SaupGubn;         // 사업자구분

        //공인인터넷 전송업무 월별설정
        public string SendMngId;		// 전송자ID
        public string SendMngName;		// 전송자명
        public string SendMngDept;		// 전송자부서
        public string WorkUserId;		// 수행자ID
        public string WorkUserName;		// 수행자명
        public string WorkUserDept;		// 수행자부서
        public string WorkUserTel;		// 수행자전화
        public string WorkUserEmail;	// 수행자Email
    }

    /// <summary>
    /// Values are set explicitly, so reordering the members does not change their numbers.
    /// </summary>
    public enum AlriLiaUserAdminGubn
    {
        SuperManager = 0,	// 슈퍼관리자(전체가입자 관리기능)
        Manager = 1,	// 관리자(전용도전체로 세금계산서 HTML로 보기,전자세금계산서 관리 메뉴 사용 가능)
        NTSTransferer = 2,	// 국세청전송(전용도전체로 전자세금계산서 관리 메뉴 사용 가능 - 데이터 삭제 제외)
        Publisher = 3,	// 일반발행자(전자세금계산서 관리 메뉴 사용 가능)
        Writer = 4,	// 일반작성자(전자세금계산서 관리 메뉴 사용 가능)
        Reader = 5,	// 일반조회자(관리메뉴 이외 읽기기능만 사용 가능)
    }

    //메일전송 파라메터 정보 구조체(계산서발행)
    public struct BillMailParam
    {
        public string BuyGubn;          // 매출매입구분
        /// <summary>
        /// This is null in a default struct. Copying the struct shares the array, while the
        /// embedded UserInfo is copied by value.
        /// </summary>
        public string[] DocKeys;        // 문서번호배열
        public UserInfo UserInfo;       // 관리자정보
        public bool IsSmsSendYn;        // SMS전송여부

        public string RcptName;         // 수신자명
        public string RcptEmail;        // 수신자에일
        public string RcptHtel;         // 수신자핸드폰
        public string SendKey;          // 전송KEY 추가(20110117) : Fault Tolerance 구성을 위해

        public string DocGubn;          // 문서구분(Y:세금계산서,A:계산서,C:신용카드,O:현금영수증)
        public string DocState;         // 문서상태
        public string ProcState;        // 처리상태
        public string DpDate;           // 거래일자
        public string Item;             // 대표품목
        public string SvcAmt;           // 공급가액
        public string TaxAmt;           // 세액
        public string TotAmt;           // 합계금액
        public string Memo;             // 메모

        //세금계산서 관련
        public string RegistNo;         // 사업자등록번호
        public string FirmName;         // 회사명

        //MIS관련
        public string AutoRcptEmail;    // 현금영수증 국세청전송용Email(20110121)

        public string TaxInvoiceXml;
        public string IssueId;
        public bool NtsModify;
    }

    //세금계산서MST 전송로그INFO 구조체
    public struct SendTaxLogInfo
    {
        public string sSendState;		// 전송상태(0:대기 1:전송성공 2:수신확인 9:오류)
        public string sProcMsg;
        public string sDockey;
        public string sDocGubn;
        public string sProcState;
        public string sItem;
        public string sDpDate;
        public string sRegistNo;
        public string sFirmName;
        /// <summary>
        /// A numeric amount, unlike the string amounts in BillMailParam.
        /// </summary>
        public long nTotAmt;
        public string sMngName;
        public string sMngHtel;
        public string sMngEmail;
    }

    //메일 발신정보 구조체
    public struct MailInfo
    {
        public string refer_email;   //홈텍스에 등록된 메일서버 제약때문에 셋팅함(2011.06.27)
        public string sender_email;
        public string sender_name;
    }

    //서비스 상태코드
    public enum ServiceState
    {
        InUse = 1,    // 가입
        Cancel = 3,  // 해지
        TerminationRequested = 6,   // 해지요청
        TerminationCompleted = 7,   // 해지완료
        Free = 8,   // 무료(기간제)
        Expired = 9,    // 기간만료
    }

    //서비스 과금방식코드
    public enum ServiceUnitTariffMethod
    {
        FlatRate = 1,    // 정액제
        Prepaid = 2,      // 선불종량제(시작일~종료일 또는 잔여횟수 or 잔여금액 테스트해서 과금)
        MeterRate = 3,   // 종량제(작업건발생에 따라 과금)
        /// <summary>
        /// Listed last, but 0 is the default value of an unset field of this type.
        /// </summary>
        None = 0,   // 과금하지 않음.(무료) -> 무료서비스 또는 브로커에 실제과금은 공급사가 직접함.
    }

    //서비스 결제상태코드
    public enum ServicePayState
    {
        DuringPaymentCheck = 1,    //결제확인중
        PaymentReceived = 2,      //결제확인완료
        NotApplicable = 3,  //해당없음 -> 과금방식코드(0 정액제, 1 선불제)
        /// <summary>
        /// 0 is what an unset field of this type holds.
        /// </summary>
        None = 0,   // 0:없음
    }

    /// <summary>
    /// XElement를 변환하는 인터페이스
    /// </summary>
    public interface IXElementConvertable
    {
        /// <summary>
        /// Returns the object's XML form for embedding in a larger document.
        /// </summary>
        XElement ToXElement();
    }
}
