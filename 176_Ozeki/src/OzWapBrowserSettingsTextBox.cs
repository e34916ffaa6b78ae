namespace Ozeki
{
    /// <summary>
    /// Shows the fixed connection type of a settings message (e.g. "GSM-GPRS"); it cannot be
    /// edited, and an empty value from the message leaves the type shown.
    /// </summary>
    public class OzWapBrowserSettingsTextBox : OzGPC_TextBox
    {
        public OzWapBrowserSettingsTextBox(string connectionType)
            : base("", connectionType)
        {
            IsReadOnly = true;
        }

        public override void SetValue(object value)
        {
            if (value == null || value.ToString() == "")
                return;
            base.SetValue(value);
        }
    }
}
