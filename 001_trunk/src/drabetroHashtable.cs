/*
 * Extends Hashtable with typed reads that return "" or a caller-given number instead of throwing,
 * plus a one-level copy.
 */
using System.Collections;

namespace DRABETRO.CommonLibrary
{
    public class drabetroHashtable : Hashtable
    {
        public string GetString(string sKey)
        {
            if (this.ContainsKey(sKey))
                return this[sKey].ToString();

            return "";
        }

        public long GetNumeric(string sKey)
        {
            return GetNumeric(sKey, -1);
        }

        public long GetNumeric(string sKey, int nChkErrNum)
        {
            // A missing key, a null value or text like "abc" all reach the catch, so "12" gives 12
            // but "abc" gives -1 by default.
            try
            {
                long lReturn = long.Parse(this[sKey].ToString());
                return lReturn;
            }
            catch
            {
                return nChkErrNum;
            }
        }

        public drabetroHashtable Copy()
        {
            drabetroHashtable retHash = new drabetroHashtable();
            // Each key is cast to string, and values are added by reference, so both tables share
            // the same value objects.
            foreach (string sKey in this.Keys)
            {
                retHash.Add(sKey, this[sKey]);
            }

            return retHash;
        }
    }
}
