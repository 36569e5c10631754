/*
 * Checks incoming request parameters against rules read from an XML spec document. On each call,
 * Validate finds the ReqParamSpecCollection element with the given Name and builds a
 * ReqParamSpecCollection from it. That in turn builds one ReqParamSpec per child element, after
 * ValidateXmlNode has checked the element's shape. The specs are applied in document order to a
 * NameValueCollection, and the first broken rule throws a ReqParamInvalidException with a readable
 * message. Spec problems and unexpected errors surface as other exception types, so callers can
 * tell rejected input from a broken spec.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Xml;
using DRABETRO.CommonLibrary.TorlaLor;

namespace DRABETRO.CommonLibrary.TorlaLor
{
    /// <summary>
    /// Root of the validator's exception family; deriving from TorlaLorPageException lets
    /// page-level handlers catch it along with other page errors.
    /// </summary>
    public class ReqParamValidatorException : TorlaLorPageException
    {
        public ReqParamValidatorException() : base() { }
        public ReqParamValidatorException(string message) : base(message) { }
        public ReqParamValidatorException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Thrown when request data breaks a spec rule; Validate rethrows it unchanged, so its message
    /// reaches the caller as written.
    /// </summary>
    public class ReqParamInvalidException : ReqParamValidatorException
    {
        public ReqParamInvalidException() : base() { }
        public ReqParamInvalidException(string message) : base(message) { }
        public ReqParamInvalidException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Thrown when the spec XML is malformed, such as a missing or repeated child node or two
    /// collections sharing one name.
    /// </summary>
    public class ReqParamSpecInvalidException : ReqParamValidatorException
    {
        public ReqParamSpecInvalidException() : base() { }
        public ReqParamSpecInvalidException(string message) : base(message) { }
        public ReqParamSpecInvalidException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// Rules for one request parameter, read from a single ReqParamSpec element; every property is
    /// set only in the constructor.
    /// </summary>
    internal class ReqParamSpec
    {
        #region properties
        internal string          Name            { get; private set; }
        internal string          Description     { get; private set; }
        internal bool            IsRequired      { get; private set; }
        internal bool            IsNullable      { get; private set; }
        internal bool            IsNumeric       { get; private set; }
        internal bool            IsAllowMinus    { get; private set; }
        internal bool            IsAllowDecimal  { get; private set; }
        internal int             MaxDecimalPlace { get; private set; }
        internal bool            IsEnum          { get; private set; }
        /// <summary>
        /// Allowed values keyed by each EnumValue's Name attribute, with its Description as the
        /// value; the descriptions are used only to build the rejection message.
        /// </summary>
        internal Dictionary<string,string>   EnumValues      { get; private set; }
        internal int             MinLength       { get; private set; }
        internal int             MaxLength       { get; private set; }
        /// <summary>
        /// Upper limit on how many values the parameter may carry, compared with
        /// GetValues(...).Length in Validate.
        /// </summary>
        internal int             MaxCount        { get; private set; }
        internal string          EregExPattern   { get; private set; }
        #endregion

        internal ReqParamSpec(XmlNode xnReqParamSpec)
        {
            try
            {
                // Runs first so the parsing below can rely on each child existing exactly once and
                // on the six flags being valid booleans; the integer children are not pre-checked,
                // so non-numeric text fails in int.Parse and is caught below.
                this.ValidateXmlNode(xnReqParamSpec);

                this.Name           = xnReqParamSpec.Attributes[ "Name" ].Value;
                this.Description    = XmlLib.GetChildNode( xnReqParamSpec, "Description" ).InnerText;
                this.IsRequired     = bool.Parse( XmlLib.GetChildNode( xnReqParamSpec, "IsRequired" ).InnerText );
                this.IsNullable     = bool.Parse( XmlLib.GetChildNode( xnReqParamSpec, "IsNullable" ).InnerText );
                this.IsNumeric      = bool.Parse( XmlLib.GetChildNode( xnReqParamSpec, "IsNumeric" ).InnerText );
                this.IsAllowMinus   = bool.Parse( XmlLib.GetChildNode( xnReqParamSpec, "IsAllowMinus" ).InnerText );
                this.IsAllowDecimal = bool.Parse( XmlLib.GetChildNode( xnReqParamSpec, "IsAllowDecimal" ).InnerText );
                this.MaxDecimalPlace= int.Parse ( XmlLib.GetChildNode( xnReqParamSpec, "MaxDecimalPlace" ).InnerText );
                this.IsEnum         = bool.Parse( XmlLib.GetChildNode( xnReqParamSpec, "IsEnum" ).InnerText );
                this.EnumValues     = new Dictionary<string,string>();

                // Each EnumValue child adds one entry, using its first Description child; a
                // repeated Name makes Dictionary.Add throw, which the catch below wraps.
                foreach (XmlNode xnEnumValue in XmlLib.GetChildNode( xnReqParamSpec, "EnumValues" ).ChildNodes)
                {
                    this.EnumValues.Add( xnEnumValue.Attributes[ "Name" ].Value,
                                         (xnEnumValue.ChildNodes.Cast<XmlNode>().Where(descriptionNode => descriptionNode.Name == "Description")).First().InnerText ); 
                }

                this.MinLength      = int.Parse ( XmlLib.GetChildNode( xnReqParamSpec, "MinLength" ).InnerText );
                this.MaxLength      = int.Parse ( XmlLib.GetChildNode( xnReqParamSpec, "MaxLength" ).InnerText );
                this.MaxCount       = int.Parse ( XmlLib.GetChildNode( xnReqParamSpec, "MaxCount" ).InnerText );
                // InnerText is an empty string rather than null when the element has no content,
                // and an empty pattern matches every value.
                this.EregExPattern  = XmlLib.GetChildNode( xnReqParamSpec, "EregExPattern" ).InnerText;
            }
            catch (Exception ex)
            {
                // Spec errors from ValidateXmlNode arrive already wrapped in an
                // ApplicationException, so the ReqParamSpecInvalidException ends up two
                // InnerException levels below this one.
                throw new ApplicationException( "XML 노드를 지정해서 요청파라미터스펙 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw되었습니다.", ex );
            }
        }

        /// <summary>
        /// Checks the element's shape before any parsing: a Name attribute, each of the thirteen
        /// required children exactly once, parseable flags, and a Name plus a Description on every
        /// EnumValue child.
        /// </summary>
        private void ValidateXmlNode( XmlNode xnReqParamSpec )
        {
            try
            {
                if ( xnReqParamSpec.Attributes[ "Name" ] == null )
                {
                    throw new ReqParamSpecInvalidException( "ReqParamSpec 노드에 Name 속성이 존재하지 않습니다." );
                }

                string[] childNodeNames = { "Description", "IsRequired", "IsNullable", "IsNumeric", "IsAllowMinus", "IsAllowDecimal", "MaxDecimalPlace", "IsEnum", "EnumValues", "MinLength", "MaxLength", "MaxCount", "EregExPattern" };

                foreach (string childNodeName in childNodeNames)
                {
                    // Counts children by element name; both zero and two-or-more are rejected, so
                    // the later GetChildNode lookups are unambiguous.
                    int childNodeCount = ( from tmpXmlNode in xnReqParamSpec.ChildNodes.Cast<XmlNode>()
                                           where tmpXmlNode.Name == childNodeName select tmpXmlNode ).Count();

                    if (childNodeCount == 0)
                    {
                        throw new ReqParamSpecInvalidException( string.Format( "ReqParamSpec 노드에 자식노드 {0} 이(가) 존재하지 않습니다.", childNodeName ) );
                    }
                    else if (childNodeCount >= 2)
                    {
                        throw new ReqParamSpecInvalidException( string.Format( "ReqParamSpec 노드에 자식노드 {0} 이(가) 2개 이상 존재합니다.", childNodeName ) );
                    }
                }

                // Only the six boolean flags are trial-parsed here; bool.TryParse accepts True or
                // False regardless of case.
                string[] boolAttributes = {"IsRequired", "IsNullable", "IsNumeric", "IsAllowMinus", "IsAllowDecimal", "IsEnum"};
                foreach (string boolAttr in boolAttributes)
                {
                    bool parsedBool;
                    if ( bool.TryParse( XmlLib.GetChildNode( xnReqParamSpec, boolAttr ).InnerText, out parsedBool ) == false )
                    {
                        throw new ReqParamSpecInvalidException( "ReqParamSpec 노드에 파싱할 수 없는 형태의 값이 존재합니다." );
                    }
                }

                // Enumerating an XmlNode yields its child nodes, so this finds the EnumValues
                // child, which the loop above has already proved exists exactly once.
                XmlNode xnEnumValues = ( from tmpXmlNode in xnReqParamSpec.Cast<XmlNode>()
                                         where tmpXmlNode.Name == "EnumValues" select tmpXmlNode ).First();

                foreach (XmlNode xnEnumValue in xnEnumValues.ChildNodes )
                {
                    if ( xnEnumValue.Attributes[ "Name" ] == null )
                    {
                        throw new ReqParamSpecInvalidException( "EnumValue 노드에 Name 속성이 존재하지 않습니다." );
                    }

                    // Only the presence of a Description is required here; if there are several,
                    // the constructor uses the first.
                    bool containsDescription = ( from tmpXmlNode in xnEnumValue.ChildNodes.Cast<XmlNode>()
                                                 select tmpXmlNode.Name ).ToList().Contains( "Description" );

                    if ( containsDescription == false )
                    {
                        throw new ReqParamSpecInvalidException( "ReqParamSpec 노드에 자식노드 Description 이 존재하지 않습니다." );
                    }
                }

            }
            catch(ReqParamSpecInvalidException ex)
            {
                // Both catches rethrow as ApplicationException, differing only in message, with
                // the original kept as InnerException.
                throw new ApplicationException( "지정한 XML 노드의 유효성을 검증 하는 도중 파라미터 스펙이 유효하지 않은 예외가 throw 되었습니다.", ex );
            }
            catch(Exception ex)
            {
                throw new ApplicationException( "지정한 XML 노드의 유효성을 검증 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex );
            }
            
        }
    }

    /// <summary>
    /// Ordered list of ReqParamSpec built from every child of one ReqParamSpecCollection element;
    /// that order is the order in which Validate checks them.
    /// </summary>
    internal class ReqParamSpecCollection
    {
        internal List<ReqParamSpec> ReqParamSpecList { get; private set; }

        internal ReqParamSpecCollection( XmlNode xnReqParamSpecCollection )
        {
            this.ReqParamSpecList = new List<ReqParamSpec>();

            foreach (XmlNode xnReqParamSpec in xnReqParamSpecCollection.ChildNodes)
            {
                // A child that fails construction throws straight out, so no partial collection is
                // ever returned.
                this.ReqParamSpecList.Add( new ReqParamSpec( xnReqParamSpec ) );
            }
        }
    }

    /// <summary>
    /// Public entry point: holds the spec document and re-reads the matching collection from it on
    /// every Validate call, so nothing is cached between calls.
    /// </summary>
    public class ReqParamValidator
    {
        private XmlDocument ReqParamSpecsXml { get; set; }

        /// <summary>
        /// The given document is stored as is; its content is not examined until Validate runs.
        /// </summary>
        public ReqParamValidator( XmlDocument reqParamSpecsXml)
        {
            this.ReqParamSpecsXml = reqParamSpecsXml;
        }

        /// <summary>
        /// A missing file and any load error, such as malformed XML, both surface as
        /// ReqParamValidatorException, the missing-file case nested inside another one.
        /// </summary>
        public ReqParamValidator( String reqParamSpecsXmlFilePath)
        {
            try
            {
                if (File.Exists( reqParamSpecsXmlFilePath ) == false)
                {
                    throw new ReqParamValidatorException( "지정한 요청파라미터스펙 XML문서가 존재하지 않습니다." );
                }

                this.ReqParamSpecsXml = new XmlDocument();

                this.ReqParamSpecsXml.Load( reqParamSpecsXmlFilePath );
            }
            catch ( ReqParamValidatorException ex )
            {
                throw new ReqParamValidatorException ( "요청 파라미터 검증기 인스턴스를 초기화 하는 도중 내부 예외가 throw 되었습니다.", ex );
            }
            catch ( Exception ex )
            {
                throw new ReqParamValidatorException ( "요청 파라미터 검증기 인스턴스를 초기화 하는 도중 예상하지 못한 예외가 throw 되었습니다.", ex );
            }
        }

        /// <summary>
        /// Returns normally only if every spec passes; parameters not named in any spec are
        /// ignored.
        /// </summary>
        public void Validate( String reqParamSpecCollectionName, NameValueCollection reqParams )
        {
            try
            {
                // Reads the Name attribute of every collection element; an element without one
                // makes .Value throw, which the final catch wraps as ReqParamValidatorException.
                List<XmlNode> xnReqParamSpecCollctionList = ( from tmpNode in ReqParamSpecsXml.SelectNodes( "/ReqParamSpecCollections/ReqParamSpecCollection" ).Cast<XmlNode>()
                                                              where tmpNode.Attributes[ "Name" ].Value == reqParamSpecCollectionName
                                                              select tmpNode ).ToList();

                if (xnReqParamSpecCollctionList.Count == 0)
                {
                    // An unknown collection name counts as invalid input and passes out unchanged,
                    // whereas a duplicate name is a spec error and is wrapped by the final catch.
                    throw new ReqParamInvalidException( "지정한 이름의 요청파라미터스펙 컬렉션이 존재하지 않습니다." );
                }
                else if (xnReqParamSpecCollctionList.Count >= 2)
                {
                    throw new ReqParamSpecInvalidException( "동일한 이름을 가진 2개 이상의 요청파라미터스펙 컬렉션이 존재합니다." );
                }

                ReqParamSpecCollection rpsc = new ReqParamSpecCollection( xnReqParamSpecCollctionList.First() );

                foreach (ReqParamSpec rp in rpsc.ReqParamSpecList)
                {
                    // Get returns null only when the key is absent, so a key present with an empty
                    // value counts as supplied.
                    if ( rp.IsRequired == true && reqParams.Get( rp.Name ) == null )
                    {
                        throw new ReqParamInvalidException( string.Format( "필수 파라미터인 '{0}' 가 존재하지 않습니다.", rp.Name ) );
                    }

                    // Absent optional parameters skip every remaining check; present ones are
                    // checked the same way as required ones.
                    if ( rp.IsRequired == true || reqParams.Get( rp.Name ) != null )
                    {
                        // Example: with MaxCount 1, a collection holding the values "1" and "2"
                        // under the key has a GetValues length of 2 and fails here.
                        if ( rp.MaxCount < reqParams.GetValues( rp.Name ).Length )
                        {
                            throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터의 값 갯수 제한은 최대 {1} 개 입니다. 현재 '{0}' 파라미터의 값 갯수는 {2} 개 입니다.",
                                                                                rp.Name, rp.MaxCount, reqParams.GetValues( rp.Name ).Length ) );
                        }

                        // Get joins multiple values with commas, so each piece is checked
                        // separately; a single value containing a comma is split too, e.g. "a,b"
                        // is checked as "a" and "b".
                        foreach (string reqParamValue in reqParams.Get( rp.Name ).Split( ',' ))
                        {
                            // Checks run unless the spec is nullable and this piece is empty; such
                            // pieces skip the length, enum, numeric and pattern rules entirely.
                            if ( rp.IsNullable == false || reqParamValue != string.Empty )
                            {
                                if ( rp.IsNullable == false && reqParamValue == string.Empty )
                                {
                                    throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터는 빈 값을 허용하지 않습니다. 값을 넣어주세요.", rp.Name ) );
                                }

                                // Length checks come before the enum and numeric checks, so an
                                // out-of-range length is the error reported.
                                if ( rp.MinLength > reqParamValue.Length )
                                {
                                    throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터의 최소 값 길이는 {1} 입니다. 현재 '{0}' 파라미터의 값 길이는 {2} 입니다.",
                                                                                        rp.Name, rp.MinLength, reqParamValue.Length ) );
                                }

                                if ( rp.MaxLength < reqParamValue.Length )
                                {
                                    throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터의 최대 값 길이는 {1} 입니다. 현재 '{0}' 파라미터의 값 길이는 {2} 입니다.",
                                                                                        rp.Name, rp.MaxLength, reqParamValue.Length ) );
                                }

                                if ( rp.IsEnum == true )
                                {
                                    if ( rp.EnumValues.ContainsKey( reqParamValue ) == false )
                                    {
                                        // Builds "key:description" pairs so the message lists
                                        // every allowed value, e.g. "(1:first, 2:second)".
                                        List<string> enumValDescList = new List<string>();

                                        foreach (string enumKey in rp.EnumValues.Keys)
                                        {
                                            enumValDescList.Add( enumKey + ":" + rp.EnumValues[ enumKey ] );
                                        }

                                        throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터는 다음의 값 중 하나여야 합니다. - ({1})",
                                                                                           rp.Name, string.Join( ", ", enumValDescList.ToArray() ) ) );
                                    }
                                }

                                if ( rp.IsNumeric == true )
                                {
                                    double doubleReqVal;

                                    // Only the success of the parse and the sign of the result are
                                    // used; the decimal checks below inspect the raw text instead.
                                    bool  bIsReqValNumeric = double.TryParse( reqParamValue, out doubleReqVal );
                                    
                                    if ( bIsReqValNumeric == false )
                                    {
                                        throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터는 반드시 숫자값이 지정되어야 합니다. 문제가 되는 파라미터 값은 '{1}' 입니다.",
                                                                                            rp.Name, reqParamValue ) );
                                    }

                                    if ( rp.IsAllowMinus == false && doubleReqVal < 0 )
                                    {
                                        throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터는 마이너스(-) 값을 허용하지 않습니다. 문제가 되는 파라미터 값은 '{1}' 입니다.",
                                                                                            rp.Name, reqParamValue ) );
                                    }

                                    // Tests the raw string for '.', so "3.0" is rejected even
                                    // though it parses to 3.
                                    if ( rp.IsAllowDecimal == false && reqParamValue.Contains( "." ) == true )
                                    {
                                        throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터는 소수점 이하 값을 허용하지 않습니다. 문제가 되는 파라미터 값은 '{1}' 입니다.",
                                                                                            rp.Name, reqParamValue ) );
                                    }

                                    // Runs for every numeric value whatever IsAllowDecimal says,
                                    // so MaxDecimalPlace also limits values when decimals are
                                    // allowed.
                                    if ( rp.MaxDecimalPlace < StringLib.GetDecimalPlaceCount( reqParamValue ) )
                                    {
                                        throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터의 소수점 이하 {1}째자리를 초과하는 값을 허용하지 않습니다. 문제가 되는 파라미터 값은 '{2}' 입니다.",
                                                                                            rp.Name, rp.MaxDecimalPlace, reqParamValue ) );
                                    }
                                }

                                if ( rp.EregExPattern != null )
                                {
                                    // Regex.IsMatch succeeds if the pattern matches anywhere in
                                    // the value unless the pattern anchors itself with ^ and $;
                                    // e.g. "[0-9]+" accepts "ab12".
                                    if ( System.Text.RegularExpressions.Regex.IsMatch( reqParamValue, rp.EregExPattern ) == false )
                                    {
                                        throw new ReqParamInvalidException( string.Format( "'{0}' 파라미터에 정의 된 형식에 맞지 않는 값이 지정되었습니다. 문제가 되는 파라미터 값은 '{1}' 입니다.",
                                                                                            rp.Name, reqParamValue ) );
                                    }
                                }
                            }
                        }

                    }
                }
            }
            catch (ReqParamInvalidException)
            {
                // A bare rethrow keeps the original stack trace and message for input errors.
                throw;
            }
            catch (Exception ex)
            {
                // Everything else, including duplicate collection names and spec parsing failures,
                // is wrapped with its cause kept as InnerException.
                throw new ReqParamValidatorException( "지정한 이름의 요청파라미터스펙을 바탕으로 지정한 요청파라미터를 검증하는 도중 예상하지 못한 예외가 발생 했습니다.", ex );
            }
        }
    }

}
