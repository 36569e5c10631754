/*
 * Contract for a response document: its outcome, a message, and a data part, each convertible to
 * XML.
 */
using System;
using System.Xml.Linq;

namespace DRABETRO.CommonLibrary.TorlaLor.ResponseXml
{
    public interface IResponseXml
    {
        ResponseXmlReturnState ReturnState { get; set; }
        String                 ReturnMessage { get; set; }
        IResponseXmlReturnData ReturnData { get; set; }

        XDocument ToXDocument();
    }

    public interface IResponseXmlReturnData
    {
        XElement ToXElement();
    }
}
