using System;
using System.Collections.Generic;
using System.Linq;


namespace DRABETRO.AlriLia.ClassLibrary
{
    /// <summary>
    /// AlriLiaUserAdmin 클래스의 강력한 형식의 컬렉션입니다.
    /// </summary>
    public class AlriLiaUserAdminCollection : List<AlriLiaUserAdmin>
    {
        /// <summary>
        /// 상위 AlriLia 시스템 객체.
        /// </summary>
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }


        /// <summary>
        /// 상위 AlriLia 기관 서비스 객체. 전체 사용자측 관리자 객체라면 null 을 가집니다.
        /// </summary>
        internal AlriLiaTaxBillService ParentAlriLiaTaxBillService { get; private set; }


        #region 객체 초기화 코드.

        /// <summary>
        /// 지정한 상위 AlriLia System 으로 AlriLiaUserAdminCollection 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaSystem"></param>
        internal AlriLiaUserAdminCollection(AlriLiaSystem parentAlriLiaSystem)
        {
            ParentAlriLiaSystem = parentAlriLiaSystem;

            // Loads every user admin in the system. ParentAlriLiaSystem.MasterDb must already be
            // set.
            AddRange(ParentAlriLiaSystem.MasterDb.GetUserAdminList());
        }

        /// <summary>
        /// 지정한 상위 AlriLia Service 으로 AlriLiaUserAdminCollection 객체를 초기화합니다.
        /// </summary>
        /// <param name="parentAlriLiaTaxBillService"></param>
        internal AlriLiaUserAdminCollection(AlriLiaTaxBillService parentAlriLiaTaxBillService)
        {
            ParentAlriLiaSystem = parentAlriLiaTaxBillService.ParentAlriLiaSystem;
            ParentAlriLiaTaxBillService = parentAlriLiaTaxBillService;

            
            // Loads only the admins whose service number matches this service's SinchNo.
            AddRange(ParentAlriLiaSystem.MasterDb.GetUserAdminList(parentAlriLiaTaxBillService.SinchNo));
        }

        #endregion -객체 초기화 코드.


        #region CRUD 관련 코드.

        /// <summary>
        /// 사용자측 관리자 정보를 등록하고, AlriLiaUserAdminCollection 에도 추가합니다.
        /// </summary>
        public new void Add(AlriLiaUserAdmin userAdmin)
        {
            // The database insert runs first, so if it throws, the list is unchanged. The object
            // is added as given; its Sid is private and cannot change here, so a new admin stays
            // at Sid 0 in the list.
            ParentAlriLiaSystem.MasterDb.InsertUserAdmin(userAdmin);

            base.Add(userAdmin);
        }

        /// <summary>
        /// 사용자측 관리자 정보를 삭제하고, AlriLiaUserAdminCollection 에서도 제거합니다.
        /// </summary>
        public new void  Remove(AlriLiaUserAdmin userAdmin)
        {
            // The database delete runs first. base.Remove then matches by reference, because
            // AlriLiaUserAdmin does not override Equals, and it does nothing if the object is not
            // in the list.
            ParentAlriLiaSystem.MasterDb.DeleteUserAdmin(userAdmin);

            base.Remove(userAdmin);
        }

        /// <summary>
        /// 사용자측 관리자 정보를 갱신하고, AlriLiaUserAdminCollection 에도 반영합니다.
        /// </summary>
        /// <param name="userAdmin"></param>
        public void Update(AlriLiaUserAdmin userAdmin)
        {
            // The database update runs before the lookup. If no admin, or more than one, in the
            // list has this Sid, the lookup throws after the database has already changed.
            ParentAlriLiaSystem.MasterDb.UpdateUserAdmin(userAdmin);

            //  AlriLiaUserAdminCollection 에 반영시킵니다.
            base.Remove(GetUserAdminBySid(userAdmin.Sid));
            // The updated object is appended, so it moves to the end of the list.
            base.Add(userAdmin);
        }


        #endregion -CRUD 관련 코드.

        /// <summary>
        /// 유일키(Sid) 를 가진 사용자측 관리자(UserAdmin) 을 가져옵니다.
        /// </summary>
        /// <param name="Sid"></param>
        private AlriLiaUserAdmin GetUserAdminBySid(int Sid)
        {
            try
            {
                // The query is lazy; each Count call enumerates the list again.
                var userAdmin = this.Where(tmpUserAdmin => tmpUserAdmin.Sid == Sid);

                if (userAdmin.Count() == 0)
                {
                    throw new Exception("지정한 유일키(Sid) 를 가진 사용자측 관리자(UserAdmin) 이 존재하지 않습니다.");
                }
                else if (userAdmin.Count() >= 2)
                {
                    throw new Exception("지정한 유일키(Sid) 를 가진 사용자측 관리자(UserAdmin) 이 두 개 이상 존재합니다.");
                }

                return userAdmin.FirstOrDefault();
            }
            catch (Exception ex)
            {
                // Every exception, including the two raised above, is wrapped in this general
                // message. The specific reason is in InnerException.
                throw new Exception("유일키(Sid) 를 지정해서 사용자측 관리자(UserAdmin)을 가져오는 도중 예상하지 못한 예외가 발생 했습니다.", ex);
            }
        }
    }
}
