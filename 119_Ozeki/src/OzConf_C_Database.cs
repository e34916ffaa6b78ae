/*
 * Defines a serializable database connection config that extends the chat connection config with a
 * single OzConf_Database held in DB. Equality and hashing look only at Name, so two configs with
 * the same Name count as equal whatever their DB settings. The types the serializer may meet
 * inside DB are found once, in the static constructor, by scanning all assemblies for subclasses
 * of OzDatabaseConnectionStringGenerator. GetKnownTypes then hands that list to the serializer.
 */
using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// This class holds the connection config for a database connection
    /// </summary>
    [DataContract(Name = "OzConf_C_Database", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Database connection config", ShortName="Database config")]
    [KnownType("GetKnownTypes")]
    [OzA_FormHeader( ButtonType = OzButtonSet.OkCancel, DisplayStyle = OzFormStyle.FullForm, DescriptionLabel = "Please provide the database configuration.")]
    public class OzConf_C_Database : OzConf_C_Chat
    {

        #region Properties
        [DataMember]
        [OzA_Form("DB")]
        [OzA_List("DB")]
        public OzConf_Database DB { get; set; }
        #endregion //Properties
        
        #region Constructors

        public OzConf_C_Database() : base()
        {
            DB = new OzConf_Database();

            // New configs start with time logging switched off on their database settings.
            DB.UseTimeLog = false;            
        }
        public override string ToString()
        {
            return Name;
        }

        /// <summary>
        /// Only Name is compared, and the base class comparison is deliberately bypassed, so a
        /// change to DB never affects equality.
        /// </summary>
        public override bool Equals(object obj)
        {
            //WARNING: The parent class normally have many useful comparisons. But don't use it!
            if (obj == null)
            {
                return false;
            }

            var other = obj as OzConf_C_Database;

            if (other == null)
            {
                return false;
            }

            return this.Name == other.Name;
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which matches Equals, where two null Names compare equal.
            return Name == null ? 0 : Name.GetHashCode();
        }
        #endregion //Constructors 

        #region KnownTypes

        static Type[] _knownTypes;

        static OzConf_C_Database()
        {
            loadKnownTypes();
        }

        static void loadKnownTypes()
        {
            _knownTypes = OzReflection.FindDerivedTypesInAllAssemblies(typeof(OzDatabaseConnectionStringGenerator), false);
        }

        /// <summary>
        /// The serializer finds this method by the name given in the KnownType attribute on the
        /// class, so renaming it breaks serialization.
        /// </summary>
        [OzA_DoNotObfuscate]
        private static Type[] GetKnownTypes()
        {
            return _knownTypes;
        }
        #endregion
    } // OzConf_C_Database
} // Ozeki
