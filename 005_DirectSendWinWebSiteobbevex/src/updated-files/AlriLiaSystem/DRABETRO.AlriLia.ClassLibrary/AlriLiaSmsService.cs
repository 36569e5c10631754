/*
 * An SMS service type that passes its parent system straight to the service base.
 */
namespace DRABETRO.AlriLia.ClassLibrary
{
    public class AlriLiaSmsService : AlriLiaService
    {
        internal AlriLiaSmsService(AlriLiaSystem parentAlriLiaSystem) : base(parentAlriLiaSystem)
        {
        }
    }
}
