/*
 * Builds an XML reply as text and writes it to the current ASP.NET HTTP response. sendResponse
 * assembles an ALRILIA root holding a RET code, a MSG in CDATA, one block per item in the data
 * list and any raw extra markup, then hands the string to sendXmlData. The draw methods turn rows,
 * dictionaries and tables into COLUMN or DT/ROW/C elements; they escape attribute names and split
 * CDATA terminators in values. sCharset feeds both the XML declaration and the response charset,
 * so set it before sending.
 */
using System;
using System.Collections;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Security;
using System.Web;

namespace DRABETRO.CommonLibrary
{

    public class XmlCmd
    {
        /// <summary>
        /// 전문의 문자열 인코딩을 지정합니다. (default= utf-8)
        /// </summary>
        private string m_sCharset = "utf-8";
        public string sCharset
        {
            get { return m_sCharset; }
            set { m_sCharset = value; }
        }

        public void sendResponse(string sRetCode, string sRetMsg)
        {
            sendResponse(sRetCode, sRetMsg, null, null);
        }

        public void sendResponse(string sRetCode, string sRetMsg, ArrayList alDataResult)
        {
            sendResponse(sRetCode, sRetMsg, alDataResult, null);
        }

        /// <summary>
        /// Items are matched by exact runtime type, so a subclass of DataRow or DataTable, or any
        /// other type, adds nothing to the output. Each item must be non-null because GetType is
        /// called on it. sAppendNodes goes in verbatim before the closing root tag, so it must
        /// already be well-formed XML.
        /// </summary>
        public void sendResponse(string sRetCode, string sRetMsg, ArrayList alDataResult, string sAppendNodes)
        {
            StringBuilder sbResponseXML = new StringBuilder();
            sbResponseXML.Append("<?xml version=\"1.0\" encoding=\"" + m_sCharset + "\"?>\n");
            sbResponseXML.Append("<ALRILIA>\n");
            // The code is upper-cased before escaping, so a null code throws; "ok" becomes
            // <RET>OK</RET>.
            sbResponseXML.Append(" <RET>" + SecurityElement.Escape(sRetCode.ToUpper()) + "</RET>\n");
            // The message is wrapped in CDATA rather than entity-escaped; a null message gives an
            // empty CDATA section because string concatenation treats null as empty.
            sbResponseXML.Append(" <MSG><![CDATA[" + escapeCData(sRetMsg) + "]]></MSG>\n");

            if (alDataResult != null)
            {
                for (int i = 0; i < alDataResult.Count; i++)
                {
                    object objTemp = alDataResult[i];

                    if (objTemp.GetType() == typeof(DataRow))
                    {
                        sbResponseXML.Append(this.drawCOLUMNNode((DataRow)objTemp));
                    }
                    else if (objTemp.GetType() == typeof(drabetroHashtable))
                    {
                        sbResponseXML.Append(this.drawCOLUMNNode((drabetroHashtable)objTemp));
                    }
                    else if (objTemp.GetType() == typeof(Dictionary<string, string>))
                    {
                        sbResponseXML.Append(this.drawCOLUMNNode((Dictionary<string, string>)objTemp));
                    }
                    else if (objTemp.GetType() == typeof(DataTable))
                    {
                        sbResponseXML.Append(this.drawDTNode((DataTable)objTemp));
                    }
                }
            }
            if (sAppendNodes != null)
            {
                sbResponseXML.Append(sAppendNodes);
            }
            sbResponseXML.Append("</ALRILIA>\n");

            this.sendXmlData(sbResponseXML.ToString());
        }

        /// <summary>
        /// Emits one COLUMN per key in the table's key enumeration order; values go through
        /// ToString and are not trimmed.
        /// </summary>
        public string drawCOLUMNNode(drabetroHashtable hData)
        {
            StringBuilder sbNodes = new StringBuilder();
            foreach (string sKey in hData.Keys)
            {
                sbNodes.Append("<COLUMN NAME=\"" + SecurityElement.Escape(sKey) + "\"><![CDATA[" + escapeCData(hData[sKey].ToString()) + "]]></COLUMN>\n");
            }
            return sbNodes.ToString();
        }

        /// <summary>
        /// Both column name and value are trimmed; a DBNull value becomes an empty string through
        /// ToString.
        /// </summary>
        public string drawCOLUMNNode(DataRow drData)
        {
            StringBuilder sbNodes = new StringBuilder();
            for (int i = 0; i < drData.Table.Columns.Count; i++)
            {
                string sColName = ((string)drData.Table.Columns[i].ColumnName).Trim();
                string sColValue = drData[i].ToString().Trim();

                sbNodes.Append("<COLUMN NAME=\"" + SecurityElement.Escape(sColName) + "\"><![CDATA[" + escapeCData(sColValue) + "]]></COLUMN>\n");
            }
            return sbNodes.ToString();
        }

        public string drawCOLUMNNode(Dictionary<string, string> dicData)
        {
            StringBuilder sbNodes = new StringBuilder();
            foreach (string sKey in dicData.Keys)
            {
                sbNodes.Append("<COLUMN NAME=\"" + SecurityElement.Escape(sKey) + "\"><![CDATA[" + escapeCData(dicData[sKey]) + "]]></COLUMN>\n");
            }
            return sbNodes.ToString();
        }

        /// <summary>
        /// NAME is the table name prefixed with DT__, so table Users gives DT__Users; each row
        /// becomes a ROW of short C elements with trimmed values.
        /// </summary>
        public string drawDTNode(DataTable dtData)
        {
            StringBuilder sbNodes = new StringBuilder();
            sbNodes.Append("<DT NAME=\"DT__" + SecurityElement.Escape(dtData.TableName) + "\">\n");
            foreach (DataRow drData in dtData.Rows)
            {
                sbNodes.Append("   <ROW>\n");
                for (int i = 0; i < drData.Table.Columns.Count; i++)
                {
                    string sColName = ((string)drData.Table.Columns[i].ColumnName).Trim();
                    string sColValue = drData[i].ToString().Trim();
                    sbNodes.Append("<C NAME=\"" + SecurityElement.Escape(sColName) + "\"><![CDATA[" + escapeCData(sColValue) + "]]></C>\n");
                }
                sbNodes.Append("   </ROW>\n");
            }
            sbNodes.Append("</DT>\n");
            return sbNodes.ToString();
        }

        /// <summary>
        /// Same layout as the DataTable overload, but each row's own Table supplies its columns,
        /// and values are not trimmed.
        /// </summary>
        public string drawDTNode(string sTableName, DataRow[] drDataList)
        {
            StringBuilder sbNodes = new StringBuilder();
            sbNodes.Append("<DT NAME=\"DT__" + SecurityElement.Escape(sTableName) + "\">\n");
            for (int i = 0; i < drDataList.Length; i++)
            {
                sbNodes.Append("   <ROW>\n");
                for (int k = 0; k < drDataList[i].Table.Columns.Count; k++)
                {
                    string sColName = ((string)drDataList[i].Table.Columns[k].ColumnName).Trim();
                    string sColValue = drDataList[i][k].ToString();
                    sbNodes.Append("<C NAME=\"" + SecurityElement.Escape(sColName) + "\"><![CDATA[" + escapeCData(sColValue) + "]]></C>\n");
                }
                sbNodes.Append("   </ROW>\n");
            }
            sbNodes.Append("</DT>\n");

            return sbNodes.ToString();
        }

        /// <summary>
        /// Splits each ]]&gt; across two CDATA sections so the value cannot close the section
        /// early: a]]&gt;b becomes a]]]]&gt;&lt;![CDATA[&gt;b, which a parser reads back as
        /// a]]&gt;b.
        /// </summary>
        private static string escapeCData(string sValue)
        {
            if (sValue == null)
            {
                return null;
            }
            return sValue.Replace("]]>", "]]]]><![CDATA[>");
        }

        /// <summary>
        /// Needs a live ASP.NET request because HttpContext.Current is dereferenced; Write appends
        /// to whatever is already in the response buffer.
        /// </summary>
        public void sendXmlData(string sXmlData)
        {
            HttpContext.Current.Response.Charset = m_sCharset;
            HttpContext.Current.Response.AddHeader("Content-Type", "text/xml");
            HttpContext.Current.Response.Write(sXmlData);
        }

    }
}
