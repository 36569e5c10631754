using System.Data.SqlClient;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLia 시스템에 대한 모든 정보를 가지고 있는 Master Db 클래스.
    /// </summary>
    internal partial class AlriLiaMasterDb
    {
        /// <summary>
        /// Master Db 접속 정보.
        /// </summary>
        private DbConnData m_MasterDbConnData;

        /// <summary>
        /// Master Db 커넥션 객체. (DbUtil 에 ref 로 넘기므로 readonly 가 아닙니다.)
        /// </summary>
        private SqlConnection m_MasterDbConn;

        /// <summary>
        /// AlriLiaMasterDb 객체를 초기화합니다.
        /// </summary>
        /// <param name="masterDbConnData"></param>
        internal AlriLiaMasterDb(DbConnData masterDbConnData)
        {
            // One connection object is built per instance and reused for every master db query.
            // The port is converted to a string for InitMasterDbConn.
            m_MasterDbConnData = masterDbConnData;
            m_MasterDbConn = new clsCommon().InitMasterDbConn(masterDbConnData.Host, masterDbConnData.Port.ToString(),
                masterDbConnData.LoginUser, masterDbConnData.LoginPwd, masterDbConnData.DbName);
        }
    }
}
