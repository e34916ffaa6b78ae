/*
 * Validates XML text against schemas loaded into one XmlSchemaSet by the Init methods, which can
 * be called several times to add schemas and return false instead of throwing. ValidateXmlString
 * parses the text, validates it, raises OnValidationError for each schema event and reports
 * failure; ValidateXMLFile reads a file through ZenbeNex.Open and applies the same check. As an
 * OzValidator, it stores the parse error text in _longDesc, which LongDescription then returns.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace Ozeki
{
    public class OzValidator_XML : OzValidator
    {
        private XmlSchemaSet _schema;

        private void CallOnValidationError(ValidationEventArgs e)
        {
            OnValidationError.Raise(this, e);
        }

        private string _longDesc;

        public event System.EventHandler<ValidationEventArgs>? OnValidationError;

        public OzValidator_XML()
        {
            _schema = new XmlSchemaSet();
        }

        public bool InitXsdFromUrl(string xsdFilePath, string targetNamespace = "")
        {
            try
            {
                _schema.Add(targetNamespace, xsdFilePath);
                return true;
            }
            catch { }
            return false;
        }

        public bool InitXsdFromString(string xsdString, string targetNamespace = "")
        {
            try
            {

                XmlReader reader = XmlReader.Create(new StringReader(xsdString));
                _schema.Add(targetNamespace, reader);
                return true;
            }
            catch { }
            return false;
        }

        public bool InitXsdFromString(Stream xsdStream, string targetNamespace = "")
        {
            try
            {
                if (xsdStream == null)
                {
                    return false;
                }

                XmlReader reader = XmlReader.Create(xsdStream);
                _schema.Add(targetNamespace, reader);
                return true;
            }
            catch { }
            return false;
        }

        public bool ValidateXmlString(string xml, out string error)
        {
            try
            {
                error = string.Empty;
                bool succes = true;
                // Passing a handler makes Validate report problems of every severity through it
                // instead of throwing, so schema problems set succes to false, and only parse or
                // other exceptions reach the catch.
                XDocument.Parse(xml).Validate(_schema, (sender, e) =>
                {
                    CallOnValidationError(e);
                    succes = false;
                });
                return succes;
            }
            catch (Exception ex)
            {
                // Only exception messages reach error; schema event details go only to
                // OnValidationError subscribers.
                error = ex.Message;
                return false;
            }
        }

        public bool ValidateXMLFile(string path)
        {
            try
            {
                string xml = ZenbeNex.Open(path).ReadToEnd();
                return ValidateXmlString(xml, out _);
            }
            catch { }
            return false;
        }

        public override string LongDescription { get { return _longDesc; } }

        public override string ShortDescription { get { return "Invalid xml."; } }

        protected override bool Validation(OzHttpRequestParams request, object sender, object param, out string errorMessage)
        {
            errorMessage = "";

            string value = param.ToString();

            // _longDesc is overwritten on each call: it is empty after a parse succeeds, holds the
            // exception message after one fails, and is null before any call.
            return ValidateXmlString(value, out _longDesc);
        }
    }
}
