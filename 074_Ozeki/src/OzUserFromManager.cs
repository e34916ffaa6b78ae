/*
 * Manages user-designed forms as a persistent singleton and converts them to and from a JSON
 * shape. Export wraps a form's name, description, icon and items in OzExportedForm, serializes the
 * wrapper and can write it to a file as UTF-8. Import reads the text back, rebuilds a new form and
 * adds or updates it in the manager. A form can also be generated from any managed item: each
 * property with a form attribute becomes a form item carrying its input type, list display type,
 * init parameters and current value. A stored form can be looked up by name and turned into a
 * runtime type and a new instance of that type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using static Ozeki.OzA;

namespace Ozeki
{
	/// <summary>
	/// This is the transfer shape for export and import. It carries no ID or title, so those are
	/// not kept across a round trip.
	/// </summary>
	[DataContract(Namespace = "Ozeki", Name = "OzExportedForm")]
	public class OzExportedForm
	{
		[DataMember]
		public string Name { get; set; }

		[DataMember]
		public string Description { get; set; }

		[DataMember]
		public string Icon { get; set; }

		[DataMember]
		public OzUserFormItem[] FormItems { get; set; }

		public OzExportedForm()
		{

		}

		public OzExportedForm(OzUserForm userForm)
		{
			Name = userForm.Name;
			Description = userForm.Description;
			Icon = userForm.Icon;
			// ToArray copies the list into a new array, so later additions to the form's list are
			// not reflected here. The items themselves are the same objects.
			FormItems = userForm.FormItems.ToArray();
		}
	}

	[OzA_NiceTypeName("Forms")]
	[OzA_Description("Create forms")]
	[OzA_Icon("OzUserFriendshipManager.svg")]
	public class OzUserFormManager : OzItemManager<OzUserForm>
	{
		private static OzUserFormManager _instance;

		public object CreateUserFormObjectInstance(string formName)
		{
			// Forms are matched by exact name. When several forms share the name, the first one in
			// the query result is used.
			List<OzUserForm> ufs = this.Select().Where(x => x.Name == formName).Query();

			if (ufs.Count == 0)
				return null;

			Type type;
			string error;

			// If the type cannot be built, null is returned and the error text is discarded.
			if (!ufs[0].BuildType(out type, out error))
				return null;

			object obj = Activator.CreateInstance(type);
			// The built type is registered with OzObjEnvelope under its assembly-qualified name
			// before the new instance is returned.
			OzObjEnvelope.RegisterRunTypeType(type.AssemblyQualifiedName, type);
			return obj;
		}

		public void ExportToFile(OzUserForm userForm, string ozfPath)
		{
			string serialized = Export(userForm);
			byte[] bytes = Encoding.UTF8.GetBytes(serialized);

			// The target folder is created first so that the write does not fail on a missing
			// directory. WriteAllBytes overwrites any existing file at the path.
			ZenbeNex.CreateDirIfNe(Path.GetDirectoryName(ozfPath));

			File.WriteAllBytes(ozfPath, bytes);
		}

		public string Export(OzUserForm userForm)
		{
			return OzSerialize.SerializeJsonToString(new OzExportedForm(userForm));
		}

		/// <summary>
		/// Properties without a form attribute are skipped, and the rest are added in the order the
		/// entity description lists them.
		/// </summary>
		public static OzUserForm createUserFormFromManagedItem(OzManagedItem item)
		{
			OzEntityDescription ed = item.M.EntityDescription;

			OzUserForm uf = new OzUserForm();

			uf.Name = getFormName(item);

			OzA_FormHeader fh = ed.Attribute<OzA_FormHeader>();

			// Description and title are set only when the entity has a form header.
			if (fh != null)
			{
				uf.Description = fh.DescriptionLabel;
				uf.Title = fh.DescriptionTitle;
			}

			if (ed.Attribute<OzA_Icon>() != null)
				uf.Icon = ed.Attribute<OzA_Icon>().Name;

			foreach (OzPropertyDesc pd in ed.Properties)
			{
				OzUserFormItem fi = createUserFormItemFromProp(pd);

				if (fi == null) continue;

				setValue(fi, pd, item);

				uf.FormItems.Add(fi);
			}

			return uf;
		}

		private static void setValue(OzUserFormItem formItem, OzPropertyDesc prop, OzManagedItem item)
		{
			// A null value leaves the item's Value unset. Any other value is stored as JSON
			// envelope text.
			object v = prop.Info.GetValue(item);

			if (v == null)
				return;

			string vv = OzSerialize.SerializeJsonEnvToString(v, null);

			formItem.Value = vv;
		}

		private static string getFormName(OzManagedItem item)
		{
			OzEntityDescription ed = item.M.EntityDescription;

			// The data contract name takes priority over the nice type name. For example,
			// OzStation yields "OzStation" rather than "Station".
			if (ed.HasAttribute<DataContractAttribute>())
				return ed.Attribute<DataContractAttribute>().Name;

			return ed.NiceTypeName;
		}

		private static OzUserFormItem createUserFormItemFromProp(OzPropertyDesc prop)
		{
			// Returning null here is how createUserFormFromManagedItem skips a property.
			OzA_Form fa = prop.FormAttr;

			if (fa == null)
				return null;

			OzUserFormItem ufi = new OzUserFormItem();

			ufi.Name = fa.Name;
			ufi.Description = fa.Description;
			ufi.FormLabel = fa.Label;
			ufi.TabPage = fa.TabPage;
			ufi.GroupBox = fa.GroupBox;

			ufi.Order = fa.Order;

			Type type = getFormInputType(prop, fa);

			if (type != null)
			{
				OzA_NiceTypeName ntn = OzA_NiceTypeName.Get(type);
				// The input type's nice type name is used when it exists and is not empty.
				// Otherwise the CLR class name is used.
				ufi.InputType = ntn == null || string.IsNullOrEmpty(ntn.Name) ? type.Name : ntn.Name;
			}

			ufi.LabelPositionComboBox = fa.LabelPosition;
			ufi.AfterLabel = fa.After;
			ufi.BelowLabel = fa.Below;

			ufi.PopupLabel = fa.Popup;

			ufi.GroupBoxClosed = fa.GroupBoxHidden;
			ufi.CSS = fa.CSSStyle;

			setInitParams(ufi, fa);

			OzA_List la = prop.ListAttr;

			// Properties without a list attribute return here, leaving ListVisibility false and
			// DisplayType null.
			if (la == null)
				return ufi;

			ufi.ListVisibility = la.Visible == OzVisibility.Visible;

			ufi.DisplayType = getListDisplayType(prop, la).Name;
			return ufi;
		}

		/// <summary>
		/// An explicit type on the form attribute wins. Otherwise the default input for the
		/// property's CLR type is used, and the result stays null when neither exists.
		/// </summary>
		private static Type getFormInputType(OzPropertyDesc prop, OzA_Form fa)
		{
			Type type = null;

			if (fa != null && fa.Type != null)
				type = fa.Type;

			OzAttributeCache ac = null;

			if (type == null && OzGFormDefaultInputs.TryGet(prop.PropertyType, out ac))
				type = ac.Form.Type;

			return type;
		}

		/// <summary>
		/// The list attribute's type is tried first, then the default list type for the property's
		/// CLR type, then OzGPC_Label. Because of the last fallback, the result is never null.
		/// </summary>
		private static Type getListDisplayType(OzPropertyDesc prop, OzA_List la)
		{
			Type type = null;

			if (la.Type != null)
				type = la.Type;

			if (type == null && OzGFormDefaultInputs.TryGet(prop.PropertyType, out OzAttributeCache ac) && ac.List != null && ac.List.Type != null)
				type = ac.List.Type;

			if (type == null)
				type = typeof(OzGPC_Label);

			return type;
		}

		/// <summary>
		/// Example: InitParameters of {5, "x"} set InitParam1 to "5" and InitParam2 to "x", and
		/// leave InitParam3 unchanged. Entries after the third are ignored.
		/// </summary>
		private static void setInitParams(OzUserFormItem userFormItem, OzA_Form fa)
		{
			object[] ips = fa.InitParameters;

			if (ips != null)
			{
				if (ips.Length >= 1)
					userFormItem.InitParam1 = ips[0].ToString();

				if (ips.Length >= 2)
					userFormItem.InitParam2 = ips[1].ToString();

				if (ips.Length >= 3)
					userFormItem.InitParam3 = ips[2].ToString();
			}
		}

		public bool ImportFromFile(string ozfPath)
		{
			// A null or empty path, or a file that does not exist, returns false instead of
			// throwing.
			if (string.IsNullOrEmpty(ozfPath) || !File.Exists(ozfPath))
				return false;

			byte[] bytes = File.ReadAllBytes(ozfPath);
			string serialized = Encoding.UTF8.GetString(bytes);

			return Import(serialized);
		}

		/// <summary>
		/// Returns false only when the text is empty or deserializes to null. Otherwise the rebuilt
		/// form is passed to AddOrUpdate.
		/// </summary>
		public bool Import(string serialized)
		{
			OzUserForm userForm = CreateUserForm(serialized);

			if (userForm == null)
				return false;

			AddOrUpdate(userForm);
			return true;
		}

		public OzUserForm CreateUserForm(string serialized)
		{
			if (string.IsNullOrEmpty(serialized))
				return null;

			OzExportedForm exportedForm = OzSerialize.DeserializeJSON<OzExportedForm>(serialized);

			if (exportedForm == null)
				return null;

			return createUserForm(exportedForm);
		}

		/// <summary>
		/// A fresh form object is created each time. Because the exported shape holds no ID, the
		/// form's identity comes from this new object.
		/// </summary>
		private OzUserForm createUserForm(OzExportedForm exportedForm)
		{
			OzUserForm userForm = new OzUserForm();
			userForm.Name = exportedForm.Name;
			userForm.Description = exportedForm.Description;
			userForm.Icon = exportedForm.Icon;

			foreach (OzUserFormItem userFormItem in exportedForm.FormItems)
				userForm.FormItems.AddOrUpdate(userFormItem);

			return userForm;
		}

		private static readonly object _sync = new object();

		public static OzUserFormManager Instance
		{
			get
			{
				// The getter checks for null before delegating, and CreateInstance repeats the
				// check under the lock.
				if (_instance == null)
					CreateInstance();

				return _instance;
			}
		}

		public static void CreateInstance()
		{
			if (_instance != null)
				return;

			lock (_sync)
			{
				if (_instance != null)
					return;

				_instance = new OzUserFormManager();
			}
		}

		/// <summary>
		/// Runs once, on the first access through Instance or CreateInstance. It names the manager,
		/// registers it as the default for OzUserForm and sets up persistence.
		/// </summary>
		private OzUserFormManager()
		{
			Name = "Forms";
			OzDefaultItemManagerList.SetDefaultItemManager(typeof(OzUserForm), this);
			MakePersistent("AppData", "FormDesigner", "Forms", "UserForm_");
		}
	}
}
