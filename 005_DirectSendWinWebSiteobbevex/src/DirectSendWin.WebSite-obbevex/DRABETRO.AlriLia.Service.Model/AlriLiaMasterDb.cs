using System.Data.SqlClient;

namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLia 시스템에 대한 모든 정보를 가지고 있는 Master Db 클래스.
    /// </summary>
    internal partial class AlriLiaMasterDb
    {
        /// <summary>
        /// AlriLiaMasterDb 객체를 초기화합니다.
        /// </summary>
        /// <param name="masterDbConnData"></param>
        internal AlriLiaMasterDb(DbConnData masterDbConnData)
        {

        }
    }
}
