/*
 * Defines the job task limit, a limitation identified by the short code JTL and with a default
 * value of 10.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Ozeki
{
    /// <summary>
    ///     Limitation of the job tasks.
    /// </summary>
    [Serializable]
    [DataContract(Name = nameof(OzLimitationJobTaskLimit), Namespace = "Ozeki")]
    [OzA_NiceTypeName("JTL")]
    public class OzLimitationJobTaskLimit : OzLimitation
    {
        #region Constants

        public const string GetShortCode = "JTL";

        #endregion

        #region Properties

        /// <summary>
        /// The default is a string, matching the type of the base property it overrides.
        /// </summary>
        public override string DefaultValue => "10";

        public override string FullName => "Job Task Limit (JTL)";

        #endregion

        #region Constructors

        public OzLimitationJobTaskLimit() : base()
        {
            // Each instance built here carries the same short code as the constant and the
            // type-name attribute.
            ShortCode = GetShortCode;
        }

        #endregion
    }
}
