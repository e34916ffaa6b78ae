/*
 * Works like an enum whose members carry MIME type strings. Each known type is a public static
 * readonly instance, and the constructor is private, so outside code gets instances only from
 * these fields or from Parse. GetValues and Parse reflect over the public static fields, so adding
 * a field here is enough to make it listed and parseable. Parse compares names with ordinal,
 * case-sensitive string equality. A matching name returns the shared instance, so reference
 * comparison against a field works for parsed values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace garviNia
{
  public sealed class ContentType
  {
    public string Value { get; private set; }

    private ContentType(string value)
    {
      Value = value;
    }

    /// <summary>
    /// Returns the Value strings rather than the instances, for example "text/plain" for TextPlain.
    /// </summary>
    public static ICollection GetValues()
    {
      var type = typeof(ContentType);
      var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);

      var vals = new List<string>();
      foreach (FieldInfo field in fields)
      {
        vals.Add(((ContentType)type.GetField(field.Name).GetValue(null)).Value);
      }

      return vals;
    }

    /// <summary>
    /// Parse("text/plain") returns the TextPlain field itself. Parse("Text/Plain") finds no match
    /// and returns a new instance, which is not reference-equal to TextPlain.
    /// </summary>
    public static ContentType Parse(string str)
    {
      Type type = typeof(ContentType);
      FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);

      foreach (FieldInfo field in fields)
      {
        ContentType contentType = (ContentType)type.GetField(field.Name).GetValue(null);
        if (contentType.Value == str)
          return contentType;
      }

      // The private constructor stays reachable here, so an unknown MIME type still produces a
      // ContentType carrying that string.
      return new ContentType(str);
    }

    public static readonly ContentType AppliacationXml = new ContentType("application/xml");
    public static readonly ContentType TextCmd = new ContentType("text/cmd");
    public static readonly ContentType TextCss = new ContentType("text/css");
    public static readonly ContentType TextCsv = new ContentType("text/csv");
    public static readonly ContentType TextHtml = new ContentType("text/html");
    public static readonly ContentType TextJavascript = new ContentType("text/javascript");
    public static readonly ContentType TextPlain = new ContentType("text/plain");
    public static readonly ContentType TextVcard = new ContentType("text/vcard");
    public static readonly ContentType TextXml = new ContentType("text/xml");
    public static readonly ContentType MultipartMixed = new ContentType("multipart/mixed");
    public static readonly ContentType MultipartAlternative = new ContentType("multipart/alternative");
    public static readonly ContentType MultipartRelated = new ContentType("multipart/related");
    public static readonly ContentType MultipartFormData = new ContentType("multipart/form-data");
    public static readonly ContentType MultipartSigned = new ContentType("multipart/signed");
    public static readonly ContentType MultipartEncrypted = new ContentType("multipart/encrypted");
    public static readonly ContentType ApplicationXWwwFormUrlEncoded = new ContentType("application/x-www-form-urlencoded");
  }
}
