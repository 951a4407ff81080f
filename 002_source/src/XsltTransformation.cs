using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Web.UI;

namespace BraleTo.SharePoint.PeopleDirectory
{
    /// <summary>
    /// This class has the utility methods to transform the XML using XSLT style sheet.
    /// The class has GetTransformedHtml, CreateXsltArgumentList methods.
    /// </summary>
    static class XsltTransformation
    {
                
        /// <summary>
        /// This method will transform the XML data against XSL style sheet
        /// and return the HTML markup
        /// </summary>
        /// <param name="xmlData">XML data string.</param>
        /// <param name="xsltToApply">XSLT style sheet to apply as a string.</param>
        /// <param name="xsltArgs">The XsltArguementList object.</param>
        /// <returns>Returns the HTML markup string that has been transformed from XML data using XSLT.</returns>
        public static string GetTransformedHtml(string xmlData, string xsltToApply, XsltArgumentList xsltArgs)
        {
            //Declaring a string.
            string strHtmlMarkup = string.Empty;

            //Open a StringReader for style sheet.
            using (StringReader stylesheet = new StringReader(xsltToApply))
            {

                //Open XmlReader for the style sheet.
                using (XmlReader xsltReader = XmlReader.Create(stylesheet))
                {

                    //Open a StringReader for the XML data.
                    using (StringReader xmlReader = new StringReader(xmlData))
                    {

                        //Open XmlReader for the XML data.
                        using (XmlReader dataReader = XmlReader.Create(xmlReader))
                        {

                            //Create and load XSL Complied transform using XSLT.
                            XslCompiledTransform xslt = new XslCompiledTransform();
                            // The stylesheet is compiled again on every call. A malformed
                            // stylesheet throws here, before any data is read. With default reader
                            // settings, a DTD in either input throws.
                            xslt.Load(xsltReader);

                            //Create memory stream.
                            using (MemoryStream ms = new MemoryStream())
                            {

                                //Open a new XMLTextWriter instance.
                                using (XmlTextWriter writer = new XmlTextWriter(ms, Encoding.ASCII))
                                {

                                    //Open a stream reader for memory stream.
                                    using (StreamReader sr = new StreamReader(ms))
                                    {

                                        //Execute method to transform the XML with XSL Style Sheet.
                                        XPathDocument doc = new XPathDocument(dataReader);
                                        // XPathDocument reads all the data into memory first.
                                        // Parameters that the stylesheet does not declare as
                                        // xsl:param are ignored.
                                        xslt.Transform(doc, xsltArgs, writer);

                                        //Assign memory stream to input string.
                                        ms.Position = 0;
                                        // ASCII bytes are valid UTF-8, so the StreamReader's
                                        // default decoding returns the markup unchanged. The
                                        // position must be rewound first, or nothing is read.
                                        strHtmlMarkup = sr.ReadToEnd();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            //Return the HTML markup string.
            return strHtmlMarkup;
        }

        /// <summary>
        /// This method will add the required parameters and assign it to the XsltArgumentList
        /// </summary>
        /// <param name="searchView">The search view.</param>
        /// <returns>Returns the XsltArgumentList object.</returns>
        public static XsltArgumentList CreateXsltArgumentList(SearchView searchView)
        {
            //Create an instance of the XsltArgumentList.
            XsltArgumentList xsltArgs = new XsltArgumentList();

            //Add the parameters.
            xsltArgs.AddParam("ShowMySiteImage", string.Empty, searchView.ShowMySiteImage);
            // Parameter names must match the stylesheet's xsl:param names exactly, including case.
            // The empty namespace URI means those params are declared without a namespace.
            xsltArgs.AddParam("ShowOnlinePresence", string.Empty, searchView.ShowOnlinePresence);
            xsltArgs.AddParam("ImageDimension", string.Empty, searchView.ImageDimension);
            xsltArgs.AddParam("ShowMySiteLink", string.Empty, searchView.ShowMySiteLink);

            //Return xslt argementlist.
            return xsltArgs;
        }

    }
}
