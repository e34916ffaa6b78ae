/*
 * Defines a blocked word for the SMS wall, stored as a named managed item whose log output goes to
 * the SMS wall app.
 */
using System.Runtime.Serialization;

namespace Ozeki
{
    /// <summary>
    /// A word that is not allowed on the SMS wall
    /// </summary>
    [OzA_NiceTypeName("Black word", Plural = "Black words")]
    [DataContract(Namespace = "Ozeki", Name = "OzBlackWord")]
    [OzA_FormHeader(DescriptionLabel = "Here you can add black words")]
    public class OzBlackWord : OzManagedItemWithName
    {
        /// <summary>
        /// Overridden only to attach form, list and non-empty validation attributes; the value
        /// itself stays in the base class.
        /// </summary>
        [DataMember]
        [OzA_NiceTypeName("Name")]
        [OzA_Form("Name", Label = "Name", TabPage = "General", GroupBox = "Name")]
        [OzA_List("Name")]
        [OzA_Validator(typeof(OzValidator_NotEmpty))]
        public override string Name
        {
            get { return base.Name; }
            set { base.Name = value; }
        }

        public OzBlackWord()
        {
        }

        /// <summary>
        /// The log source is set before base initialization runs.
        /// </summary>
        protected override void InitLoadedOrCreated(OzCreateAction createAction)
        {
            M.LogSource = OzAppSMSWall.Instance.LogSource;
            base.InitLoadedOrCreated(createAction);
        }
    }
}
