/*
 * Stores the outbox size limit as a serializable setting that is edited on the "Advanced" tab of a
 * form and checked by OutboxSizeValidator. Both constructors go through init, so a new instance
 * holds 25000 unless a size is given.
 */
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Maximum outbox size. When the outbox gets full, new messages are not accepted until the messages in the outbox are sent.
    /// </summary>
    [DataContract(Name = "OzConf_C_MaxOutboxSize", Namespace = "Ozeki")]
    public class OzConf_C_MaxOutboxSize : OzManagedItem
    {
        /// <summary>
        /// Only the validator attribute applies bounds here, so a value set in code or through the
        /// constructor is not range-checked by this class.
        /// </summary>
        [DataMember]
        [OzA_Validator(typeof(OutboxSizeValidator))]
        [OzA_Form("MaxOutboxSize",
            Label = "Outbox size",
            GroupBoxHidden = true,
            GroupBox = "Outbox",
            TabPage = "Advanced",
            Popup = "Set a limit for the maximum outbox size. If the outbox reaches this limit, the system will not accept new messages until the messages from the outbox are sent.",
            Description = "Please configure the maximum outbox size for your system.")]
        public int MaxSize { get; set; }

        private void init(int maxOutboxSize = 25000)
        {
            MaxSize = maxOutboxSize;
        }

        public OzConf_C_MaxOutboxSize()
        {
            init(25000);
        }

        public OzConf_C_MaxOutboxSize(int maxOutboxSize)
        {
            init(maxOutboxSize);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // With the default, this gives "Outbox limit: 25000".
            sb.Append("Outbox limit: ").Append(MaxSize);

            return sb.ToString();
        }
    }

    /// <summary>
    /// Outbox size number validator.
    /// </summary>
    public class OutboxSizeValidator : OzValidator_Numeric
    {
        /// <summary>
        /// Passes the bounds 1 and 100000 to the numeric validator base, so the default of 25000
        /// lies inside them.
        /// </summary>
        public OutboxSizeValidator()
            : base(1, 100000)
        {
        }
    }
}
