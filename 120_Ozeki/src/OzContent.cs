/*
 * Defines the base content item: a named, time-stamped message text that is serialized through
 * data contracts, mapped to the Content SQL table and shown in lists. The static constructor
 * gathers every derived content type once, and GetKnownTypes hands them to the data contract
 * serializer so subclasses can round-trip where an OzContent is expected. Description,
 * GetDescriptionGPC and GetPreviewContent build the list cell: an icon or type label, a download
 * link for the text, and a popup table of the form-visible properties read by reflection. ToTags,
 * ToMessage and ToMessages turn content into outgoing OzMessage objects, and subclasses override
 * ToTags to attach tags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;



namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Content", Plural = "Content")]
    [OzA_Description("You can create your custom content.")]
    [DataContract(Name = "OzContent", Namespace = "Ozeki")]
    [KnownType("GetKnownTypes")]
    [OzA_SQLTable("Content")]
    public class OzContent : OzManagedItemWithName, IOzUpdateNotification
    {
        public const string FormName_Name = "Name";
        /// <summary>
        /// Derived content types found across all loaded assemblies; filled once by the static
        /// constructor and returned by GetKnownTypes.
        /// </summary>
        static Type[] _knownTypes;



        static OzContent()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzContent), false);

        }

        /// <summary>
        /// Named by the KnownType attribute on the class, so the data contract serializer calls it
        /// by reflection to learn which subclasses may appear in place of OzContent; it returns the
        /// array cached by the static constructor.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }

        [DataMember]
        [OzA_SQLColumn("name")]
        [OzA_NiceTypeName("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_List("Name", CSSStyle = "max-width:200px")]
        [OzA_Form(
            FormName_Name,
            Type = typeof(OzGPC_TextBox),
            Order = -2,
            GroupBox = "Identification", TabPage = "General",
            Label = "Content name",
            Description = "Please provide a unique name for this content")]
        [OzA_ComboOption]
        public override string Name
        {
            get
            {
                return base.Name;
            }
            set
            {
                base.Name = value;
                // Raises the change notification under the form field name, so anything bound to
                // the Name field sees edits made through this setter.
                CallOnPropertyChanged(FormName_Name);
            }
        }


        private DateTime _createdTime;
        [DataMember]
        [OzA_SQLColumn("CreatedTime", DataType = OzDataType.DateTime)]
        [OzA_Order(Direction = OzOrderDirection.Descending)]
        [OzA_List("Creation date", CSSStyle = "max-width:200px")]
        public virtual DateTime CreatedTime
        {
            get
            {
                // An unset field holds default(DateTime), so the first read stamps OzDateTime.Now
                // and keeps it; an item with no stored value reports the time of its first read,
                // and later reads return that same value.
                if (_createdTime == null || _createdTime == new DateTime())
                {
                    _createdTime = OzDateTime.Now;
                }
                return _createdTime;
            }
            set
            {
                _createdTime = value;
            }
        }

        [OzA_List("Download")]
        public OzGPC Description
        {
            get
            {
                // Builds the Download list cell: the part from GetDescriptionGPC, followed by a
                // popup whose HTML is the preview table from GetPreviewContent.
                OzGPC_List tmp = new OzGPC_List() { Orientation = OzListItemType.Horizontal };
                tmp.Add(GetDescriptionGPC());

                var desc = new OzGPC_PopUpDesc(GetPreviewContent().GetHTML());
                desc.CSS.Box.MarginLeft = "5px";
                desc.CSSUpdate();
                tmp.Add(desc);

                return tmp;
            }
        }

        protected virtual OzGPC GetDescriptionGPC()
        {
            // With non-empty text, the cell shows the type icon (if any) and a download link
            // titled with the text stripped of HTML tags and shortened by GetFrontWithDots(30).
            // Without text, it falls back to the type's nice name and then to a fixed notice.
            if (!string.IsNullOrEmpty(MessageText))
            {
                OzGPC_List fileDownload_list = new OzGPC_List();
                fileDownload_list.Orientation = OzListItemType.Horizontal;
                fileDownload_list.ItemDistance = "5px";
                OzGPC typeIconForPreview = GetTypeIconForPreview();
                if (typeIconForPreview != null)
                {
                    fileDownload_list.Add(typeIconForPreview);
                }
                string title = MessageText.HTMLRemoveTags().GetFrontWithDots(30);
                fileDownload_list.Add(GetMessageTextDownloadLabel(MessageText, title));
                return fileDownload_list;
            }

            if (EntityDescription.NiceTypeName is string nicename)
            {
                return new OzGPC_Label(nicename);
            }
            return new OzGPC_Label("The content name is not defined;");
        }

        protected OzGPC GetTypeIconForPreview()
        {
            OzGPC contentType;
            // Prefers the 16x16 path from an OzA_Icon attribute, drawn at 18 pixels square; with
            // no path it falls back to GetContentTypeGPC, which subclasses may override.
            string path = GetIconPath(true);
            if (!string.IsNullOrEmpty(path))
            {
                var img = new OzGPC_Image(path);
                img.CSS.Box.Width = "18px";
                img.CSS.Box.Height = "18px";
                img.CSSUpdate();
                contentType = img;
            }
            else
            {
                contentType = GetContentTypeGPC();
            }
            return contentType;
        }


        private OzGPC GetMessageTextDownloadLabel(string messageToDownload, string title)
        {
            if (string.IsNullOrEmpty(messageToDownload)) return null;
            // The link carries the full text as a base64 text/plain UTF-8 data URI, and Download
            // makes the browser save it as a file; null or empty text yields no link.
            return new OzGPC_Hyperlink("data:text/plain;charset=utf-8;base64," + messageToDownload.EncodeToBase64StringNoLoss(), title) { Download = true };
        }

        public virtual OzGPC GetContentGPC()
        {
            return new OzGPC_Label(MessageText);
        }

        public virtual OzGPC GetPreviewIconGPC()
        {
            return null;
        }

        protected virtual OzGPC GetContentTypeGPC()
        {
            return new OzGPC_Label(this.EntityDescription.NiceTypeName);
        }

        public virtual OzGPC GetPreviewContent()
        {
            // Only properties with a form attribute are shown, in ascending form Order; with none,
            // the method returns null before building any table.
            var descriptions = EntityDescription.Properties.Where(x => x.FormAttr != null).ToList();
            descriptions = descriptions.OrderBy(x => x.FormAttr.Order).ToList();
            if (descriptions.Count == 0)
            {
                return null;
            }
            OzGPC_Table table = new OzGPC_Table();
            table.CSS.Box.AlignSelf = BoxAlignItems.Center;
            table.RefreshStyle();

            // The first row is a bold header label capped at 500 pixels wide, added before any
            // property row.
            OzGPC_Label content_label = new OzGPC_Label(this.M.EntityDescription.NiceTypeName);
            content_label.CSS.Text.WordWrap = TextWordWrap.Break_Word;
            content_label.CSS.Text.FontWeight = OzFontWeight.Bold;
            content_label.CSS.Box.MaxWidth = "500px";
            content_label.CSSUpdate();
            OzGPC_TableRow headerRow = new OzGPC_TableRow();
            headerRow.CSS.Text.TextAlign = TextAlign.Left;
            headerRow.RefreshStyle();
            headerRow.AddTableData(content_label, 1);
            table.AddRow(headerRow);

            foreach (var desc in descriptions)
            {
                // Any exception while reading or formatting one property is swallowed, so that
                // property is skipped and the rest still render.
                try
                {
                    // Properties typed as OzGPC are skipped, and a null value also skips the row.
                    if (desc.Info.PropertyType == typeof(OzGPC))
                    {
                        continue;
                    }
                    bool valid = true;

                    var propertyValue = desc.Info.GetValue(this, null);
                    if (propertyValue == null)
                    {
                        continue;
                    }

                    var contentString = "";
                    // Enums show their OzA_NiceTypeName text and other values use ToString; an
                    // empty result from either drops the row at the check below.
                    if (propertyValue is Enum propertyValueEnum)
                    {
                        contentString = OzA_NiceTypeName.Get(propertyValueEnum);
                    }
                    else
                    {
                        contentString = propertyValue.ToString();
                    }

                    // Identity fields are hidden: any form name containing ManagedID (for example
                    // "ManagedID2"), the Name field and the Help field are marked invalid.
                    if (desc.FormAttr.Name.Contains("ManagedID") || desc.FormAttr.Name == OzContent.FormName_Name || desc.FormAttr.Name == "Help")
                    {
                        valid = false;
                    }

                    if (!string.IsNullOrEmpty(contentString) & valid)
                    {
                        OzGPC_TableRow row = new OzGPC_TableRow();
                        row.CSS.Text.TextAlign = TextAlign.Left;
                        row.RefreshStyle();
                        OzGPC_Label labelForDesc = null;

                        // The label comes from the form Label as rich text; failing that, from the
                        // form Name, with After set as raw HTML when present; failing that, from
                        // After alone as rich text. With neither Name nor After, the row is
                        // dropped.
                        if ((string.IsNullOrEmpty(desc.FormAttr.Label)))
                        {
                            if (string.IsNullOrEmpty(desc.FormAttr.Name))
                            {
                                if (!string.IsNullOrEmpty(desc.FormAttr.After))
                                {
                                    labelForDesc = new OzGPC_Label(desc.FormAttr.After, OzGPC_Label.ContentMode.RichText);
                                }
                                else
                                {
                                    valid = false;
                                }
                            }
                            else
                            {
                                labelForDesc = new OzGPC_Label(desc.FormAttr.Name);
                                if (!string.IsNullOrEmpty(desc.FormAttr.After))
                                {
                                    labelForDesc.DangerousHtml = desc.FormAttr.After;
                                }
                            }
                        }
                        else
                        {
                            labelForDesc = new OzGPC_Label(desc.FormAttr.Label, OzGPC_Label.ContentMode.RichText);
                        }

                        if (valid)
                        {
                            labelForDesc.CSS.Text.FontWeight = OzFontWeight.Bold;
                            labelForDesc.CSS.Text.WordBreak = TextWordBreak.Normal;
                            labelForDesc.CSSUpdate();

                            OzGPC_Label contentLabel = new OzGPC_Label(contentString);
                            contentLabel.CSS.Text.WordWrap = TextWordWrap.Break_Word;
                            contentLabel.CSS.Box.MaxWidth = "500px";
                            contentLabel.CSSUpdate();

                            row.AddTableData(contentLabel, 1);
                            table.AddRow(row);
                            // Each shown property row is followed by a one-column separator row.
                            table.AddRowHR(1);
                        }
                    }
                }
                catch
                {
                }
            }

            // Removes the last record, which after at least one property row is the trailing
            // separator added by the loop.
            if (table.Records.Count != 0)
            {
                table.RemoveRowAt(table.Records.Count - 1);
            }

            return table;
        }

        public string GetIconPath(bool mini = false)
        {
            string name = string.Empty;
            // Reads OzA_Icon from the runtime type, including inherited attributes, and uses the
            // first one found. With mini it takes Mini16x16, otherwise Name; with no attribute the
            // result is an empty string.
            object[] items = this.GetType().GetCustomAttributes(typeof(OzA_Icon), true);

            if (items.Length > 0)
            {
                if (mini)
                {
                    name = (items[0] as OzA_Icon).Mini16x16;
                }
                else
                {
                    name = (items[0] as OzA_Icon).Name;
                }
            }
            return name;
        }




        /// <summary>
        /// Validated as non-empty and stored in the MessageText column; it becomes the Text of
        /// every message ToMessage builds.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        [OzA_SQLColumn("MessageText")]
        public virtual string MessageText { get; set; }


        /// <summary>
        /// Converts content to tags. If the content cannot be converted into Tags, null is returned.
        /// </summary>
        public virtual Dictionary<string, string> ToTags()
        {
            return null;
        }

        /// <summary>
        /// Does nothing in the base type; subclasses may override it to read their values from
        /// tags.
        /// </summary>
        public virtual void FromTags(Dictionary<string, string> tags)
        {

        }

        /// <summary>
        /// Tags from ToTags are attached as given; a content without tags (null) attaches none.
        /// </summary>
        public virtual OzMessage ToMessage(string ToAddress)
        {
            var message = new OzMessage();
            message.Text = MessageText;
            message.ToAddress = ToAddress;

            var dictionary = ToTags();
            if (dictionary != null)
                message.Tags.AddTag(dictionary);

            return message;
        }
        public virtual List<OzMessage> ToMessages(List<string> ToAddresses)
        {
            var messages = new List<OzMessage>();

            // Builds one message per address in list order. Duplicate addresses give duplicate
            // messages, an empty list gives an empty result, and a null list throws
            // NullReferenceException at the foreach.
            foreach (var t in ToAddresses)
            {
                var msg = ToMessage(t);
                messages.Add(msg);
            }

            return messages;
        }


        private Dictionary<string, string> _tempTags;
        public Dictionary<string, string> TempTags
        {
            get
            {
                // Created on first read, and again after a null assignment, so the getter never
                // returns null.
                if (_tempTags == null)
                    _tempTags = new Dictionary<string, string>();

                return _tempTags;
            }
            set
            {
                _tempTags = value;
            }
        }
    }
}
