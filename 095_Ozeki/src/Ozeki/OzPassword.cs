using System.ComponentModel;
using System.Globalization;
using System.Runtime.Serialization;

namespace Ozeki;

/// <summary>
/// A password kept encrypted (3DES, as the other e-mail settings keep theirs) in the stored
/// settings; cast to string for the plain text.
/// </summary>
[DataContract(Name = "OzPassword", Namespace = "Ozeki")]
[TypeConverter(typeof(OzPasswordConverter))]
public class OzPassword
{
    [DataMember] private string _passwordEncrypted;
    private string _passwordDecrypted;

    public static implicit operator OzPassword(string password)
    {
        var p = new OzPassword();
        p._passwordDecrypted = password ?? "";
        p._passwordEncrypted = string.IsNullOrEmpty(password) ? "" : OzFeatureEncryption.Encrypt3DES(password);
        return p;
    }

    public static explicit operator string(OzPassword password)
    {
        if (password == null)
            return "";
        if (password._passwordDecrypted == null)
            password._passwordDecrypted = string.IsNullOrEmpty(password._passwordEncrypted) ? "" : OzFeatureEncryption.Decrypt3DES(password._passwordEncrypted);
        return password._passwordDecrypted;
    }

    public override string ToString()
    {
        return (string)this;
    }
}

/// <summary>Turns the text a form sends into an OzPassword.</summary>
public class OzPasswordConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string s ? (OzPassword)s : base.ConvertFrom(context, culture, value);
    }
}

/// <summary>
/// Form input of an OzPassword setting: the kernel's password editor (the stored password never goes
/// into the page; an empty field keeps it), handing the typed text to the setting as an OzPassword.
/// </summary>
public class OzGPC_OzPasswordEditor : OzGPC_PasswordEditorSimple, IOzPropertyTreeObject
{
    public OzGPC_OzPasswordEditor() : base("") { }

    public bool SetObjectValue(OzPropertyTreeItem pti, object currentValue, object setValue, Dictionary<string, string> propandvalues, out bool modified, out string errorMessage)
    {
        errorMessage = "";
        modified = setValue is string text && text.Length > 0;
        if (modified)
            pti.SetPropertyValue(pti.ParentObject, (OzPassword)(string)setValue);
        return true;
    }
}
