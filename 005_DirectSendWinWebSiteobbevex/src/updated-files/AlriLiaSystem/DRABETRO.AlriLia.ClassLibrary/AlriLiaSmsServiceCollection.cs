/*
 * A plain list of SMS services with no members of its own.
 */
using System.Collections.Generic;

namespace DRABETRO.AlriLia.ClassLibrary
{
    public class AlriLiaSmsServiceCollection : List<AlriLiaSmsService>
    {
    }
}
