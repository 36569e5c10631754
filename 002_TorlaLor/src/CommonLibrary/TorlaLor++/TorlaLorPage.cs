/*
 * Base page that gathers query-string and form values into RequestParams, has the subclass build
 * an XML response, and writes whatever resulted. Exceptions from parsing or Process are turned
 * into a response by ErrorAction, so WriteResponseXml runs either way.
 */
using System;
using System.Collections.Specialized;
using System.Xml;

namespace DRABETRO.CommonLibrary.TorlaLor
{
    public abstract class TorlaLorPage : System.Web.UI.Page
    {
        protected NameValueCollection RequestParams { get; private set; }
        protected XmlDocument ResponseXml { get; set; }

        protected TorlaLorPage()
        {
            RequestParams = new NameValueCollection();
            this.ResponseXml = new XmlDocument();
        }

        private void Page_Load()
        {
            try
            {
                this.ParseRequestParams();
                this.ResponseXml = this.Process();
            }
            catch(Exception ex)
            {
                this.ResponseXml = this.ErrorAction( ex );
            }

            this.WriteResponseXml( this.ResponseXml );
        }

        private void ParseRequestParams()
        {
            if ( Context.Request.QueryString.Count != 0 )
            {
                RequestParams.Add ( Context.Request.QueryString );
            }

            if ( Context.Request.Form.Count != 0 )
            {
                RequestParams.Add ( Context.Request.Form );
            }

            foreach (var tmpKey in RequestParams.AllKeys)
            {
                // Escaping '%' before '+' makes UrlDecode give back the same text: "a+b%20"
                // becomes "a%2Bb%2520" and decodes to "a+b%20", leaving Trim as the net effect.
                // Setting through the indexer also leaves each key with one comma-joined value.
                RequestParams[ tmpKey ] = Server.UrlDecode( RequestParams[ tmpKey ].Replace( "%", "%25" ).Replace( "+", "%2B" ) ).Trim();
            }
        }

        protected abstract XmlDocument Process();

        protected abstract XmlDocument ErrorAction( Exception ex );

        protected abstract void WriteResponseXml( XmlDocument xmlDocument );
    }
}
