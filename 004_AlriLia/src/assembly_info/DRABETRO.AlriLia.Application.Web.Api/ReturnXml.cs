/*
 * Builds the XML reply that the API pages return. Each constructor makes a document with an
 * AlriLia root holding RET, the result's ToString text, and MSG, the message, then appends data
 * from a dictionary, a DataRow or a DataTable as further children. ToXmlDocument converts the
 * result through XmlLib for the page pipeline, while ToXDocument hands out the stored document
 * itself. Every builder wraps its failures in ApiWebAppException, so an error inside a table row
 * ends up nested under several layers of wrapping.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using System.Xml.Linq;
using DRABETRO.CommonLibrary;

#endregion

namespace DRABETRO.AlriLia.Application.Web.Api
{
    public class ReturnXml
    {
        #region Private Constants

        /// <summary>
        /// Prefixed to the table name in the DT element's NAME attribute: a table named Bills
        /// becomes DT__Bills.
        /// </summary>
        private const string DataTableNamePrefix = "DT__";

        private class Declaration
        {
            internal const string Version = "1.0";
            internal const string Encoding = "utf-8";
            internal const string StandAlone = "no";
        }

        /// <summary>
        /// ApiWebAppPage looks up AlriLia and RET by literal strings when logging, so renaming
        /// these elements here breaks that lookup.
        /// </summary>
        internal class ElementNames
        {
            internal const string AlriLia = "AlriLia";
            internal const string Ret = "RET";
            internal const string Msg = "MSG";
            internal const string Column = "COLUMN";
            internal const string DataTable = "DT";
            internal const string DataRow = "ROW";
            internal const string DataTableColumn = "C";
        }

        internal class AttributeNames
        {
            internal const string Name = "NAME";
        }

        #endregion
        

        //
        // Private Property
        //

        private XDocument ReturnXDocument { get; set; }

        //
        // Constructor
        //

        public ReturnXml(ApiReturnResult returnResult, string returnMessage)
        {
            ReturnXDocument = MakeReturnXDocument(returnResult, returnMessage);
        }

        public ReturnXml(ApiReturnResult returnResult, string returnMessage, Dictionary<string, string> dicData)
        {
            ReturnXDocument = MakeReturnXDocument(returnResult, returnMessage, dicData);
        }

        public ReturnXml(ApiReturnResult returnResult, string returnMessage, DataRow dataRow)
        {
            ReturnXDocument = MakeReturnXDocument(returnResult, returnMessage, dataRow);
        }

        public ReturnXml(ApiReturnResult returnResult, string returnMessage, DataTable dataTable)
        {
            ReturnXDocument = MakeReturnXDocument(returnResult, returnMessage, dataTable);
        }


        //
        // Public Method
        //

        public XmlDocument ToXmlDocument()
        {
            return XmlLib.ConvertToXmlDocument(ReturnXDocument);
        }

        /// <summary>
        /// Returns the stored document, not a copy; changes made by the caller also show up in
        /// later ToXmlDocument output.
        /// </summary>
        public XDocument ToXDocument()
        {
            return this.ReturnXDocument;
        }


        //
        // Private Method
        //

        private XDocument MakeReturnXDocument(ApiReturnResult returnResult, string returnMessage)
        {
            XDocument xDocument = null;

            try
            {
                // RET always comes before MSG; a null message gives an empty MSG element, because
                // LINQ to XML ignores null content.
                xDocument =
                    new XDocument(
                        new XDeclaration(Declaration.Version, Declaration.Encoding, Declaration.StandAlone),
                        new XElement(ElementNames.AlriLia,
                            new XElement(ElementNames.Ret, returnResult.ToString()),
                            new XElement(ElementNames.Msg, returnMessage)
                        )
                    );
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "Api 요청 성공/실패 결과 값, 결과 메세지를 지정해서 리턴 XML 문서를 만드는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xDocument;
        }

        private XDocument MakeReturnXDocument(ApiReturnResult returnResult, string returnMessage, Dictionary<string, string> dicData)
        {
            XDocument xDocument = null;

            try
            {
                xDocument = MakeReturnXDocument(returnResult, returnMessage);
                // Data elements go after MSG, so RET and MSG stay the first two children whichever
                // overload is used.
                xDocument.Element(ElementNames.AlriLia).Add(DictionaryToXElementList(dicData));
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "Dictionary 데이터를 지정해서 리턴 XML 문서를 만드는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xDocument;
        }

        private XDocument MakeReturnXDocument(ApiReturnResult returnResult, string returnMessage, DataRow dataRow)
        {
            XDocument xDocument = null;

            try
            {
                xDocument = MakeReturnXDocument(returnResult, returnMessage);
                xDocument.Element(ElementNames.AlriLia).Add(DataRowToXElementList(dataRow));
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException("데이터 행을 지정해서 리턴 XML 문서를 만드는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xDocument;
        }

        private XDocument MakeReturnXDocument(ApiReturnResult returnResult, string returnMessage, DataTable dataTable)
        {
            XDocument xDocument = null;

            try
            {
                xDocument = MakeReturnXDocument(returnResult, returnMessage);
                xDocument.Element(ElementNames.AlriLia).Add(DataTableToXElementList(dataTable));
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException("데이터 테이블을 지정해서 리턴 XML 문서를 만드는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xDocument;
        }


        private List<XElement> DictionaryToXElementList(Dictionary<string, string> dicData)
        {
            List<XElement> xElementList = new List<XElement>();

            try
            {
                // Each entry becomes a COLUMN with the key in NAME and the value as CDATA, in
                // dictionary enumeration order; values are not trimmed, and a null value makes
                // ToString throw, which is wrapped.
                foreach (var key in dicData.Keys)
                {
                    xElementList.Add(
                        new XElement(ElementNames.Column,
                            new XAttribute(AttributeNames.Name, key),
                            new XCData(dicData[key].ToString())
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "지정한 Dictionary 데이터를 XElement 리스트로 변환하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xElementList;
        }

        private List<XElement> DataRowToXElementList(DataRow dataRow)
        {
            List<XElement> xElementList = new List<XElement>();

            try
            {
                // One COLUMN per table column with trimmed name and value; a DBNull value becomes
                // empty text, since DBNull.ToString returns an empty string.
                foreach (DataColumn column in dataRow.Table.Columns)
                {
                    xElementList.Add(
                        new XElement(ElementNames.Column,
                            new XAttribute(AttributeNames.Name, column.ColumnName.Trim()),
                            new XCData(dataRow[column].ToString().Trim())
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException("지정한 DataRow 를 XElement 로 변환하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xElementList;
        }

        private List<XElement> DataTableToXElementList(DataTable dataTable)
        {
            List<XElement> xElementList = new List<XElement>();

            try
            {
                // Returns a single DT element holding one ROW per data row, each made of C
                // elements: a table T with column id gives DT NAME=DT__T containing ROW and C
                // NAME=id. An empty table yields a DT with no children.
                xElementList.Add(
                    new XElement(ElementNames.DataTable, new XAttribute(AttributeNames.Name, DataTableNamePrefix + dataTable.TableName),
                        DataTableRowCollectionToXElementList(dataTable.Rows)
                    )
                );
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "지정한 DataTable 을 XElement 로 변환 하고, 그 값을 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xElementList;
        }

        private List<XElement> DataTableRowCollectionToXElementList(DataRowCollection dataTableRowCollection)
        {
            List<XElement> xElementList = new List<XElement>();

            try
            {
                foreach (DataRow dataTableRow in dataTableRowCollection)
                {
                    // Rows keep the order of the table's Rows collection.
                    xElementList.Add(new XElement(ElementNames.DataRow, DataTableRowToXElementList(dataTableRow)));
                }
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "DataTable 에 속해있는 DataRowCollection 을 지정해서 XElement 리스트로 변환하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xElementList;
        }

        private List<XElement> DataTableRowToXElementList(DataRow dataRow)
        {
            List<XElement> xElementList = new List<XElement>();

            try
            {
                // Same trimming and DBNull handling as DataRowToXElementList, but emits C
                // elements, which sit inside each ROW.
                foreach (DataColumn column in dataRow.Table.Columns)
                {
                    xElementList.Add(
                        new XElement(ElementNames.DataTableColumn,
                            new XAttribute(AttributeNames.Name, column.ColumnName.Trim()),
                            new XCData(dataRow[column].ToString().Trim())
                        )
                    );
                }
            }
            catch (Exception ex)
            {
                throw new ApiWebAppException(
                    "DataTable 에 속해있는 DataRow 를 지정해서 XElement 리스트로 변환하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex);
            }

            return xElementList;
        }
    }
}
