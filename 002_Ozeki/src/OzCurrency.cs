/*
 * Defines a currency record stored in the ozcurrency table and identified only by its name. The
 * name serves as the SQL primary key, the item ID and the string form. Two currencies with the
 * same name would therefore collide, which is why the manager adds a unique-name constraint.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ozeki
{
	[Serializable, DataContract(Name = "OzCurrency", Namespace = "Ozeki"), OzA_NiceTypeName("Currency", Plural = "Currencies")]
	[OzA_FormHeader(DescriptionLabel = "You may add any 3 digit currency symbol to this list.")]
	[OzA_SQLTable("ozcurrency", DefaultOrder = "Name")]
	public class OzCurrency : OzManagedItemWithName
	{
		public const string SQLTableName = "ozcurrency";
		private string _name;

		/// <summary>
		/// The primary key is read straight from Name and has no setter of its own.
		/// </summary>
		[OzA_SQLPrimaryColumn("id")]
		public string SqlID
		{
			get { return Name; }
		}

		protected override string GetID()
		{
			return Name;
		}

		[XmlIgnore, DataMember]
		[OzA_SQLColumn("name"), OzA_ComboOption, OzA_NiceTypeName("Name"), OzA_Validator(typeof(OzValidator_NotEmpty))]
		[OzA_Form("Name", GroupBox = "Identification", Order = -1000, Type = typeof(OzGPC_TextBox)), OzA_List("Name", Order = -1000)]
		[OzA_Order(Direction = OzOrderDirection.Ascending)]
		public override string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		/// <summary>
		/// The parameterless constructor leaves Name null until it is set.
		/// </summary>
		public OzCurrency() { }

		public OzCurrency(string name)
		{
			Name = name;
		}

		public override string ToString()
		{
			return Name;
		}
	}
}
