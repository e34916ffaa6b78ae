/*
 * Converts objects of type T to and from text in one of two formats, chosen once at construction:
 * XML through XmlSerializer, or "name=value" pairs joined by '&' built from T's public fields by
 * reflection. Serialize and Deserialize dispatch on that choice. The parameterless constructor
 * leaves the default SerializeType value and no URL encoding.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace garviNia
{
  internal class HttpTemplateSerializer<T> where T : class
  {
    private readonly SerializeType _serializeType;
    private readonly bool _htmlEncode;

    public HttpTemplateSerializer()
    {
    }

    public HttpTemplateSerializer( SerializeType serializeType, bool htmlEncode)
    {
      _serializeType = serializeType;
      _htmlEncode = htmlEncode;
    }

    public string Serialize(T obj)
    {
      return _serializeType == SerializeType.XML ? SerializeXML(obj) : SerializeAmpersand(obj);
    }

    public T Deserialize(string response)
    {
      return _serializeType == SerializeType.XML ? DeserializeXml(response) : DeserializeAmpersand(response);
    }

    /// <summary>
    /// Serialize the input object instance to XML.
    /// </summary>
    /// <param name="obj">The input object instance</param>
    /// <returns>The serialized XML string</returns>
    private string SerializeXML(T obj)
    {
      // Empty namespaces suppress the xmlns:xsi and xmlns:xsd attributes on the root element.
      var emptyNs = new XmlSerializerNamespaces(new[] { XmlQualifiedName.Empty });
      var serializer = new XmlSerializer(typeof(T));
      
      var settings = new XmlWriterSettings {Indent = true, OmitXmlDeclaration = true};

      using (var stringWriter = new StringWriter())
      using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings) )
      {
        serializer.Serialize(xmlWriter, obj, emptyNs);
        return stringWriter.ToString();
      }
    }

    /// <summary>
    /// Fields are written in GetFields order, and properties are ignored. With URL encoding on,
    /// To="36 1" and Text=null produce "To=36+1&amp;Text=", where a null becomes an empty value.
    /// </summary>
    private string SerializeAmpersand(T obj)
    {
      var fields = typeof(T).GetFields();
      var contentBuilder = new StringBuilder();

      int number = 0;
      foreach (var field in fields)
      {
        number++;
        var value = obj.GetType().GetField(field.Name).GetValue(obj);
        contentBuilder.Append(field.Name).Append("=").Append(value== null ? "": (_htmlEncode ? HttpUtility.UrlEncode(value.ToString()) : value.ToString()));
        // The separator goes only between pairs, so the text never ends with '&'.
        if (number < fields.Count())
          contentBuilder.Append("&");

      }
      return contentBuilder.ToString();
    }

    private T DeserializeXml(string response)
    {
      var serializer = new XmlSerializer(typeof(T));
      using (var reader = new StringReader(response))
      {
        return (T) serializer.Deserialize(reader);
      }
    }

    /// <summary>
    /// T needs a parameterless constructor, and every name must be a public string field of T.
    /// Values are trimmed but not URL-decoded. "errorcode=0&amp;errormsg=" sets errorcode to "0"
    /// and errormsg to "". A pair without '=' sets null, and "a=b=c" keeps only "b".
    /// </summary>
    private T DeserializeAmpersand(string response)
    {
      var parameters = response.Split('&');
      var obj = Activator.CreateInstance<T>();
      var parsedParams = parameters.Select(parameter => parameter.Split('='));

      foreach (var param in parsedParams)
      {
        obj.GetType().GetField(param[0]).SetValue(obj, param.Length == 1 ? null : param[1].Trim());
      }
      return obj;
    }
  }
}
