/*
 * Wraps an authentication scheme name as a shared instance with the known schemes as public static
 * fields. GetValues and Parse find those instances by reflecting over the public static fields.
 * Callers compare instances by reference, so Parse hands back the shared instance when the name
 * matches one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace garviNia
{
  public sealed class AuthenticationType
  {
    public string Value { get; private set; }

    public AuthenticationType(string value)
    {
      Value = value;
    }

    /// <summary>
    /// Each public static field holds an AuthenticationType, so every field can be cast and its
    /// Value collected; the result is a list of strings.
    /// </summary>
    public static ICollection GetValues()
    {
      var type = typeof(AuthenticationType);
      var fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);

      var vals = new List<string>();
      foreach (FieldInfo field in fields)
      {
        vals.Add(((AuthenticationType)type.GetField(field.Name).GetValue(null)).Value);
      }

      return vals;
    }

    public static AuthenticationType Parse(string str)
    {
      Type type = typeof(AuthenticationType);
      FieldInfo[] fields = type.GetFields(BindingFlags.Static | BindingFlags.Public);

      foreach (FieldInfo field in fields)
      {
        var authenticationType = (AuthenticationType)type.GetField(field.Name).GetValue(null);
        // String equality is ordinal and case-sensitive, so Parse("basic") does not match Basic.
        if (authenticationType.Value == str)
          return authenticationType;
      }

      // An unknown name gets a fresh instance, which never equals None or Basic by reference.
      return new AuthenticationType(str);
    }

    public static readonly AuthenticationType None = new AuthenticationType("None");
    public static readonly AuthenticationType Basic = new AuthenticationType("Basic");
  }
}
