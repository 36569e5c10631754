namespace DRABETRO.AlriLia.ClassLibrary {
    
    
    #pragma warning disable 1591

    /// <summary>
    /// Empty, and it shares its name with System.Xml.Schema.XmlSchemaException, so the using
    /// directives decide which one a reference gets.
    /// </summary>
    public class XmlSchemaException {
    }
}
