/*
 * A tax-bill service built on the shared service base that exposes admin users and business
 * information, both settable only inside this class.
 */
using DRABETRO.CommonLibrary;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public class AlriLiaTaxBillService : AlriLiaService
    {
        internal AlriLiaTaxBillService(AlriLiaSystem parentAlriLiaSystem) : base(parentAlriLiaSystem)
        {
        }

        public AlriLiaUserAdminCollection UserAdmins { get; private set; }

        public AlriLiaTaxBillServiceBusinessInformation BizInfo { get; private set; }
    }
}
