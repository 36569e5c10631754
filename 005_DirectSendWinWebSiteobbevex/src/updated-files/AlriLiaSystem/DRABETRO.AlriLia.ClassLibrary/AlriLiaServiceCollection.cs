/*
 * A list of AlriLiaService items that keeps a reference to the AlriLiaSystem it was built for and
 * offers tax-bill and SMS sub-collections that only this class can set.
 */
using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public class AlriLiaServiceCollection : List<AlriLiaService>
    {
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }

        public AlriLiaTaxBillServiceCollection TaxBillServices { get; private set; }

        public AlriLiaSmsServiceCollection SmsServices { get; private set; }

        public AlriLiaServiceCollection(AlriLiaSystem parentAlriLiaSystem)
        {
            this.ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
