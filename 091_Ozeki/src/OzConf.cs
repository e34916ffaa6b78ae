/*
 * Base configuration entity shown in the system settings list and form, whose class attributes
 * hide the add, delete, selection and index controls. The DataContract setup serializes subclasses
 * through the known-type list from GetKnownTypes. Instances start NotConfigured with a name that
 * must not be empty, the list shows and sorts by Caption, and Description falls back to the form
 * header label.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Ozeki
{
	[Serializable]
	[OzA_NiceTypeName("General setting", Plural = "General settings")]
	[OzA_ListHeader("SystemSettings", 
		Label = "System settings",
		AddButtonVisible = OzVisibility.Hidden, 
		DeleteButtonVisible = OzVisibility.Hidden, 
		CheckBoxVisible = OzVisibility.Hidden,
		EmptyRowVisible = OzVisibility.Hidden,
		IndexVisible = OzVisibility.Hidden,
		MultiSelect = false,
		RemoveVisible = OzVisibility.Hidden,
		SelectionCountVisible = OzVisibility.Hidden)]
	[OzA_FormHeader(DescriptionLabel = "The general configuration of the user interface.")]

	[DataContract(Name = "OzConf", Namespace = "Ozeki")]
	[KnownType("GetKnownTypes")]
	[OzA_Icon("OzSystemConfig_icon.svg")]
	public class OzConf : OzManagedItemWithName, IOzUpdateNotification
	{
		public const string SystemConfig_TypeIcon = "OzSystemConfig_icon.svg";
		public const string ServiceConfig_TypeIcon = "OzServiceConfig_icon.svg";

		[DataMember]
		public OzConfigurationState ConfigurationState;

		private string _description = null;

		/// <summary>
		/// Without arguments the name defaults to Config.
		/// </summary>
		public OzConf() : this("Config")
		{
		}

		public OzConf(string name)
		{
			this.Name = name;
			this.ConfigurationState = OzConfigurationState.NotConfigured;
		}

		#region Properties

		[DataMember]
		[OzA_NiceTypeName("Name")]
		[OzA_Validator(typeof(OzValidator_NotEmpty))]
		public override string Name
		{
			get { return base.Name; }
			set { base.Name = value; }
		}

		[OzA_List("ConfigurationName", Label = "Configuration name", CSSStyle = "font-weight:bold;")]
		[OzA_Order(Direction = OzOrderDirection.Ascending)]
		public string Caption
		{
			get
			{
				return GetCaption();
			}
		}

		/// <summary>
		/// Caption feeds the bold list column and the ascending sort, so an override changes both
		/// what is shown and the row order.
		/// </summary>
		protected virtual string GetCaption()
		{
			return this.Name;
		}

		[DataMember]
		[OzA_List("Description")]
		public virtual string Description
		{
			get
			{
				// Null or empty triggers the fallback: the DescriptionLabel of the OzA_FormHeader
				// on EntityDescription, or "No description provided" when that label is null, is
				// stored in _description so later reads return it directly; assigning an empty
				// string brings the fallback back.
				if (string.IsNullOrEmpty(this._description))
				{
					return this._description = this.EntityDescription.Attribute<OzA_FormHeader>().DescriptionLabel ?? "No description provided";
				}

				return this._description;
			}
			set
			{
				this._description = value;
			}

		}

		#endregion

		public virtual object Fork()
		{
			return this.M.Fork();
		}

		public virtual bool Hidden
		{
			get { return false; }
		}

		#region Constants
		public const string TAB_GENERAL = "General";
		public const string TAB_ADVANCED = "Advanced";
		public const string GROUP_CONNECTION = "Connection";

		#endregion


		static OzConf()
		{
		}

		#region Methods

		private static Type[] _knownTypes = null;

		/// <summary>
		/// Found by name through KnownType("GetKnownTypes"), so renaming it breaks serialization of
		/// subclasses; the first call scans all assemblies for types derived from OzConf and the
		/// static field keeps that array for later calls.
		/// </summary>
		[OzA_DoNotObfuscate]
		static Type[] GetKnownTypes()
		{
			if (_knownTypes != null)
			{
				return _knownTypes;
			}
			_knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzConf), false);
			return _knownTypes;
		}

		#endregion
    }
}
