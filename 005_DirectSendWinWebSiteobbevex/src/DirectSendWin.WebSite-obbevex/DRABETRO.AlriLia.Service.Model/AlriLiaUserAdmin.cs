using DRABETRO.AlriLia.ClassLibrary;

using System.Data;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLia 시스템의 사용자측 관리자
    /// </summary>
    public class AlriLiaUserAdmin
    {
        /// <summary>
        /// 일련번호.
        /// </summary>
        public int Sid { get; internal set; }

        /// <summary>
        /// 해당 사용자 관리자가 관리하는 서비스 고유번호.
        /// </summary>
        public string SinchNo { get; set; }

        /// <summary>
        /// 관리자 명.
        /// </summary>
        public string MngName { get; set; }

        /// <summary>
        /// 관리자 ID.
        /// </summary>
        public string MngId { get; set; }

        /// <summary>
        /// 관리자 비밀번호
        /// </summary>
        public string MngPwd { get; set; }

        /// <summary>
        /// 관리자 구분.
        /// </summary>
        public AlriLiaUserAdminGubn MngGubn { get; set; }

        /// <summary>
        /// 관리자 부서.
        /// </summary>
        public string MngDept { get; set; }

        /// <summary>
        /// 관리자 이메일.
        /// </summary>
        public string MngEmail { get; set; }

        /// <summary>
        /// 자동 메일 전송사용여부.
        /// </summary>
        public string AutoMail { get; set; }


        /// <summary>
        /// 기존에 설치된 값으로 초기화 된 객체를 생성합니다.
        /// </summary>
        /// <param name="dataRow"></param>
        internal AlriLiaUserAdmin(DataRow dataRow)
        {
            Sid = System.Convert.ToInt32(dataRow["sid"]);
            SinchNo = dataRow["sinch_no"].ToString().Trim();
            MngName = dataRow["mng_name"].ToString().Trim();
            MngId = dataRow["mng_id"].ToString().Trim();
            MngPwd = dataRow["mng_pwd"].ToString().Trim();
            MngGubn = (AlriLiaUserAdminGubn)int.Parse(dataRow["mng_gubn"].ToString().Trim());
            MngDept = dataRow["mng_dept"].ToString().Trim();
            MngEmail = dataRow["mng_email"].ToString().Trim();
        }

        /// <summary>
        /// 신규 객체 생성자
        /// </summary>
        private AlriLiaUserAdmin()
        {
            
        }
        /// <summary>
        /// 신규 객체 생성자
        /// </summary>
        public static AlriLiaUserAdmin GetNewUserAdmin()
        {
            return new AlriLiaUserAdmin();
        }
    }
}
