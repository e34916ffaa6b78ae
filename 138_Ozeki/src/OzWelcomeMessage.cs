/*
 * Defines a named welcome message with its text and a sort position. Each new instance gets an
 * Order one past the largest Order held by the default item manager, so it is placed last in the
 * ascending list.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace Ozeki
{
    [OzA_NiceTypeName("Welcome message"), DataContract(Name= "OzWelcomeMessage", Namespace = "Ozeki"), OzA_FormHeader(DescriptionLabel = "Please add welcome messages to your system. Welcome messages will appear when you clear the screen.")]
    public class OzWelcomeMessage : OzManagedItemWithName
    {
        /// <summary>
        /// The override adds DataMember to Name, while reads and writes go straight to the base
        /// property.
        /// </summary>
        [DataMember]
        public override string Name
        {
            get => base.Name;
            set => base.Name = value;
        }

        [DataMember,
            OzA_Form("Message", Label = "Message", GroupBox = "Message"), 
            OzA_List("Message")]

        public string Message { get; set; }

        [DataMember, OzA_NiceTypeName("Order"),
            OzA_Form("Order", Label = "Order", GroupBox = "Message", InitParameters = new object[] { 1, Int32.MaxValue }),
            OzA_List("Order"),
            OzA_Order(Direction = OzOrderDirection.Ascending),
            OzA_Validator(typeof(OzValidator_NotEmpty))]
        public int Order { get; set; }

        public OzWelcomeMessage()
        {
            Init();
        }

        public OzWelcomeMessage(string msg)
        {
            // Init runs first, so this constructor also assigns the next Order before the text is
            // set.
            Init();
            Message = msg;
        }

        private void Init()
        {
            // Order starts at 1 when no default manager is registered or no messages are stored.
            // Otherwise, stored orders 1, 2 and 5 give a new Order of 6.
            OzItemManager<OzWelcomeMessage> manager = OzDefaultItemManagerList.GetDefaultItemManager<OzWelcomeMessage>();
            if (manager == null)
            {
                Order = 1;
                return;
            }
            var list = manager.Select().Query();
            if (list.Count == 0)
            {
                Order = 1;
                return;
            }
            int max = list.Max(x => x.Order);
            Order = max + 1;
        }
    }
}
