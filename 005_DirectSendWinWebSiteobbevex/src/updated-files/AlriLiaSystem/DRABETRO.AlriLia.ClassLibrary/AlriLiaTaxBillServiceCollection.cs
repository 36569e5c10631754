/*
 * A list of tax-bill services that keeps the AlriLiaSystem given to its constructor, visible only
 * to code in this assembly.
 */
using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public class AlriLiaTaxBillServiceCollection : List<AlriLiaTaxBillService>
    {
        internal AlriLiaSystem ParentAlriLiaSystem { get; private set; }

        public AlriLiaTaxBillServiceCollection(AlriLiaSystem parentAlriLiaSystem)
        {
            this.ParentAlriLiaSystem = parentAlriLiaSystem;
        }
    }
}
