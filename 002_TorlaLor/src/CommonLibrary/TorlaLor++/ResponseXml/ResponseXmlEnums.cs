/*
 * The two outcomes a response can report: success or failure.
 */
namespace DRABETRO.CommonLibrary.TorlaLor.ResponseXml
{
    public enum ResponseXmlReturnState
    {
        OK  , FAIL
    }
}
