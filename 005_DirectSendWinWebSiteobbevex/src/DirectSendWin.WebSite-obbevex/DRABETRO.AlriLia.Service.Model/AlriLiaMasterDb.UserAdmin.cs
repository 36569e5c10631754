using System;
using System.Collections.Generic;
using System.Data;
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLiaMasterDb 의 사용자측 관리자(accountinfo) 관련 부분.
    /// </summary>
    internal partial class AlriLiaMasterDb
    {
        /// <summary>
        /// 사용자측 관리자 조회 쿼리 (조건 없음).
        /// </summary>
        private const string UserAdminSelectQuery =
            "SELECT sid, sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_email FROM " + clsCommon.ACCOUNT_TABLE;

        /// <summary>
        /// 전체 사용자측 관리자 목록을 가져옵니다.
        /// </summary>
        internal IEnumerable<AlriLiaUserAdmin> GetUserAdminList()
        {
            return SelectUserAdminList(UserAdminSelectQuery + " ORDER BY sinch_no, sid");
        }

        /// <summary>
        /// 지정한 서비스(신청번호)의 사용자측 관리자 목록을 가져옵니다.
        /// </summary>
        /// <param name="sinchNo">신청번호</param>
        internal IEnumerable<AlriLiaUserAdmin> GetUserAdminList(string sinchNo)
        {
            return SelectUserAdminList(UserAdminSelectQuery
                + " WHERE sinch_no = '" + StringLib.AddQuotation(sinchNo) + "' ORDER BY sid");
        }

        /// <summary>
        /// 사용자측 관리자 정보를 등록합니다.
        /// </summary>
        internal void InsertUserAdmin(AlriLiaUserAdmin userAdmin)
        {
            ExecuteUserAdminCommand(
                "INSERT INTO " + clsCommon.ACCOUNT_TABLE + " (sinch_no, mng_id, mng_name, mng_pwd, mng_gubn, mng_dept, mng_email) VALUES ('"
                + StringLib.AddQuotation(userAdmin.SinchNo) + "','"
                + StringLib.AddQuotation(userAdmin.MngId) + "','"
                + StringLib.AddQuotation(userAdmin.MngName) + "','"
                + StringLib.AddQuotation(userAdmin.MngPwd) + "','"
                + (int)userAdmin.MngGubn + "','"
                + StringLib.AddQuotation(userAdmin.MngDept) + "','"
                + StringLib.AddQuotation(userAdmin.MngEmail) + "')",
                "사용자측 관리자 정보를 등록하지 못했습니다.");

            // 등록된 행의 일련번호(Sid) 로 갱신/삭제하므로 새 일련번호를 객체에 반영합니다.
            userAdmin.Sid = Convert.ToInt32(DbUtil.fnGetScalarValue(ref m_MasterDbConn, "SELECT MAX(sid) FROM " + clsCommon.ACCOUNT_TABLE
                + " WHERE sinch_no = '" + StringLib.AddQuotation(userAdmin.SinchNo) + "' AND mng_id = '" + StringLib.AddQuotation(userAdmin.MngId) + "'", null, null));
        }

        /// <summary>
        /// 사용자측 관리자 정보를 일련번호(Sid) 로 찾아 갱신합니다.
        /// </summary>
        internal void UpdateUserAdmin(AlriLiaUserAdmin userAdmin)
        {
            ExecuteUserAdminCommand(
                "UPDATE " + clsCommon.ACCOUNT_TABLE + " SET "
                + " sinch_no = '" + StringLib.AddQuotation(userAdmin.SinchNo) + "',"
                + " mng_id = '" + StringLib.AddQuotation(userAdmin.MngId) + "',"
                + " mng_name = '" + StringLib.AddQuotation(userAdmin.MngName) + "',"
                + " mng_pwd = '" + StringLib.AddQuotation(userAdmin.MngPwd) + "',"
                + " mng_gubn = '" + (int)userAdmin.MngGubn + "',"
                + " mng_dept = '" + StringLib.AddQuotation(userAdmin.MngDept) + "',"
                + " mng_email = '" + StringLib.AddQuotation(userAdmin.MngEmail) + "'"
                + " WHERE sid = " + userAdmin.Sid,
                "사용자측 관리자 정보를 갱신하지 못했습니다.");
        }

        /// <summary>
        /// 사용자측 관리자 정보를 일련번호(Sid) 로 찾아 삭제합니다.
        /// </summary>
        internal void DeleteUserAdmin(AlriLiaUserAdmin userAdmin)
        {
            ExecuteUserAdminCommand(
                "DELETE FROM " + clsCommon.ACCOUNT_TABLE + " WHERE sid = " + userAdmin.Sid,
                "사용자측 관리자 정보를 삭제하지 못했습니다.");
        }

        /// <summary>
        /// 조회 쿼리를 실행해서 행마다 AlriLiaUserAdmin 객체로 바꿉니다.
        /// </summary>
        private List<AlriLiaUserAdmin> SelectUserAdminList(string query)
        {
            DataSet ds = new DataSet();
            string result = DbUtil.fnGetDataSet(ref m_MasterDbConn, query, ref ds);
            m_MasterDbConn.Close();

            if (result.Trim() != "1")
                throw new Exception("사용자측 관리자 목록을 가져오는 도중 오류가 발생했습니다. (" + result + ")");

            List<AlriLiaUserAdmin> userAdmins = new List<AlriLiaUserAdmin>();
            foreach (DataRow row in ds.Tables[0].Rows)
                userAdmins.Add(new AlriLiaUserAdmin(row));

            return userAdmins;
        }

        /// <summary>
        /// 등록/갱신/삭제 쿼리를 실행하고, 처리된 행이 없으면 예외를 throw 합니다.
        /// </summary>
        private void ExecuteUserAdminCommand(string query, string failMessage)
        {
            if (DbUtil.fnExecuteCommand(ref m_MasterDbConn, query, null) <= 0)
                throw new Exception(failMessage);
        }
    }
}
