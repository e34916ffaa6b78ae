/*
 * Bind response body with one field, the system ID, which CreateFields creates and AddFields
 * registers.
 */
namespace Ozeki.Smpp
{
    /// <summary>
    /// Represents the bind response.
    /// </summary>
    public class PDUBody_BIND_RESP : OzSmpp_PDUSegment
    {
        public OzSmpp_SystemId SystemId;

        #region Constructors

        /// <summary>
        /// Creates no fields here, so SystemId stays null until CreateFields runs.
        /// </summary>
        public PDUBody_BIND_RESP() { }

        public PDUBody_BIND_RESP(byte[] bytes) : base(bytes) { }
        #endregion

        #region Fields

        public override void CreateFields()
        {
            SystemId = new OzSmpp_SystemId();
        }

        public override void AddFields()
        {
            Fields.Add(SystemId);
        }
        #endregion
    }
}
