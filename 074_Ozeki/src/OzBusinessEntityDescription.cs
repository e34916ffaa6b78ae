/*
 * Versioned description of a business entity. Its ID combines its name and version, and its
 * property definitions live in a persistent manager stored under that ID.
 */
using System;
using System.Linq.Expressions;
using System.Runtime.Serialization;

using Ozeki.Core;

namespace Ozeki
{
    [OzA_NiceTypeName("Business entity description")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business entity description")]
    [DataContract(Name = "OzBusinessEntityDescription", Namespace = "Ozeki")]
	public class OzBusinessEntityDescription : OzManagedItemWithVisibleName
    {
        [OzA_List]
        public string Version { get; set; }

        /// <summary>
        /// The ID is the file-name form of Name, an underscore, then Version, so versions 1.0.0 and
        /// 2.0.0 of the same name get distinct IDs.
        /// </summary>
        protected override string GetID() // base property for managed item
        {
            return this.Name.ToFileName() + "_" + Version;
        }

        public Type BaseType { get; set; }

        OzBusinessEntityPropertyManager _properties;
        public OzBusinessEntityPropertyManager Properties
        {
            get
            {
				// The manager is built only on first access; the second check inside the lock on
				// this makes racing threads share one manager.
				return _properties ?? createPropertyManager();
            }
        }

		OzBusinessEntityPropertyManager createPropertyManager()
        {
			if ( _properties != null ) return _properties;
		
			lock ( this )
			{
				if ( _properties != null ) return _properties;

				_properties = new OzBusinessEntityPropertyManager();
				// The storage path includes this.ID and is fixed when the manager is built, so set
				// Name and Version before Properties is first read.
				_properties.MakePersistent("AppData", "CRM", "BusinessEntityDescriptions", "Properties", this.ID, "BusinessEntityProperty_");
				
				
				
			return _properties;
			
			}
        }
        
		

        public OzBusinessEntityDescription()
		{
            Version = "1.0.0";
		}
    }
}
