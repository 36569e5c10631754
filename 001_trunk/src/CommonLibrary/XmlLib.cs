using System;
using System.Xml;
using System.Linq;
using System.Xml.Linq;
using System.Collections.Generic;

namespace DRABETRO.CommonLibrary
{
    /// <summary>
    /// Xml 파일, 스트링을 처리하는 메서드를 모아 둔 유틸리티 클래스 입니다.<BR/>
    /// 이 클래스는 절대로 클래스 맴버 변수를 선언해서는 안되며 즉, 상수 외에는 클래스 맴버 변수가 선언되지 않아야 합니다.
    /// </summary>
    public static class XmlLib
    {

        /// <summary>
        /// 지정한 노드의 자식노드중 지정한 이름의 노드와 같은 노드를 찾아서 리턴합니다.
        /// </summary>
        /// <param name="parentNode">이 노드의 자식노드중에서 검색할 것이므로, 부모노드가 될 노드가 지정되어야 함.</param>
        /// <param name="childNodeName">자식노드의 이름 중에서 찾고자 하는 이름을 지정해야 함.</param>
        /// <returns></returns>
        public static XmlNode GetChildNode(XmlNode parentNode, string childNodeName)
        {
            // Only direct children of parentNode are searched, not deeper descendants. Names are
            // compared exactly and case-sensitively, including any prefix. If several children
            // match, the first in document order wins. If none match, null is returned.
            XmlNode resultXmlNode = null;

            try
            {
                List<XmlNode> returnChildNodeList = parentNode.ChildNodes.Cast<XmlNode>().Where(tmpChildNode => tmpChildNode.Name == childNodeName).ToList();
                if (returnChildNodeList.Count >= 1)
                {
                    resultXmlNode = returnChildNodeList.First();
                }
            }
            catch (Exception e)
            {
                // A null parentNode also ends up here, wrapped as CommonLibraryException.
                throw new CommonLibraryException("지정한 이름을 가진 자식 노드를 가져오는 도중 예상하지 못한 예외가 throw 되었습니다.", e);
            }

            return resultXmlNode;
        }

        /// <summary>
        /// XmlDocument 형식을 LINQ To XML 의 XDocument 형식으로 변환합니다.
        /// </summary>
        /// <param name="xmlDoc">변환하고자 하는 XmlDocument</param>
        /// <returns>변환이 정상적으로 이루어졌으면 XDocument 객체, 그 밖의 경우 null</returns>
        public static XDocument ConvertToXDocument(XmlDocument xmlDoc)
        {
            XDocument resultXDoc = null;

            try
            {
                // XmlNodeReader reads the existing DOM directly, so the document is not serialized
                // to text and parsed again.
                resultXDoc = XDocument.Load(new XmlNodeReader(xmlDoc));
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("", e);
            }

            return resultXDoc;
        }

        /// <summary>
        /// XDocument 형식을 XmlDocument 형식으로 변환합니다.
        /// </summary>
        /// <param name="xDoc">변환하고자 하는 XDocument 객체</param>
        /// <returns>XmlDocument 객체</returns>
        public static XmlDocument ConvertToXmlDocument(XDocument xDoc)
        {
            // The result is never null. Either the loaded document is returned or an exception is
            // thrown.
            XmlDocument resultXmlDoc = new XmlDocument();

            try
            {
                // The reader is disposed once Load has consumed it.
                using (XmlReader reader = xDoc.CreateReader())
                {
                    //리더를 이용하여 새로운 XmlDocument를 메모리에 생성
                    resultXmlDoc.Load(reader);
                }
            }
            catch (Exception e)
            {
                throw new CommonLibraryException("", e);
            }

            return resultXmlDoc;
        }
    }
}
