using System;

namespace Ozeki
{
    /// <summary>
    /// The SMS text editor: a text area for the message (its value and form name are the text
    /// area's) and a place under it, on the right, for controls that work on the text.
    /// </summary>
    public class OzGPC_SMSE_MessageText : OzGPC_List, IInput<string>
    {
        public OzGPC_TextArea MessageBox { get; private set; }

        public OzGPC_ContainerObject BottomRight { get; private set; }

        public string Name { get { return MessageBox.Name; } set { MessageBox.Name = value; } }

        public string Value { get { return MessageBox.Value; } set { MessageBox.Value = value; } }

        public event EventHandler<OzAjaxUpdateArgs_WithItemT<string>> OnInputValueChanged
        {
            add { MessageBox.OnInputValueChanged += value; }
            remove { MessageBox.OnInputValueChanged -= value; }
        }

        public OzGPC_SMSE_MessageText()
        {
            MessageBox = new OzGPC_TextArea();
            MessageBox.CSS.Box.Width = "100%";
            MessageBox.CSSUpdate();
            BottomRight = new OzGPC_ContainerObject();
            OzGPC_List bottom = new OzGPC_List { Orientation = OzListItemType.Horizontal };
            bottom.CSS.Box.JustifyContent = BoxJustifyContent.Flex_End;
            bottom.CSSUpdate();
            bottom.Add(BottomRight);
            AddItems(MessageBox, bottom);
        }

        public void SetValue(object value)
        {
            MessageBox.SetValue(value);
        }

        public bool TryParse(OzHttpRequestParams request, object sender, string from, out object to)
        {
            return MessageBox.TryParse(request, sender, from, out to);
        }
    }
}
