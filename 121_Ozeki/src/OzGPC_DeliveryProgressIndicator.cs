/*
 * Shows a chat message's delivery progress and edit state as CSS classes on a list control, styled
 * by DeliveryProgressIndicator.css, which HeadElements adds to the page. It keeps two independent
 * class groups: a modifier (deleted or modified) and a delivery status, and the status group is
 * used only when deliveryIndicatorRequired was true. The constructor sets both groups from the
 * message. The Update_* methods later swap one class in a group for another and call RefreshClass.
 */
using System.Collections.Generic;

namespace Ozeki
{
    public class OzGPC_DeliveryProgressIndicator : OzGPC_List
    {
        /// <summary>
        /// When false, no delivery status class is added, either at construction or by the Update_*
        /// status methods; modifier classes are still applied.
        /// </summary>
        bool _deliveryIndicatorRequired;

        public OzGPC_DeliveryProgressIndicator(OzMessage message, bool deliveryIndicatorRequired)
        {
            ItemDistance = "0";
            _deliveryIndicatorRequired = deliveryIndicatorRequired;

            AddClass("DeliveryProgressIndicator");

            InitModifierUsingMessage(message);
            InitDeliveryStatusUsingMessage(message);
        }

        protected override List<OzHtmlHead> HeadElements()
        {
            List<OzHtmlHead> elements = base.HeadElements();

            elements.Add(new OzHtmlHead_CSS("DeliveryProgressIndicator.css"));
            return elements;
        }

        /// <summary>
        /// Maps the message's status to one status class; NotYetSubmitted and any value not listed
        /// fall through to the sending class. This path neither removes earlier status classes nor
        /// calls RefreshClass, which setDeliveryStatus does.
        /// </summary>
        public void InitDeliveryStatusUsingMessage(OzMessage message)
        {
            // The constructor has already applied the modifier; applying it again replaces the
            // earlier modifier class.
            InitModifierUsingMessage(message);

            if(!_deliveryIndicatorRequired)
            {
                return;
            }

            switch (message.DeliveryStatus)
            {
                case OzMessageDeliveryStatus.Submitted:
                    AddClass(ClassDeliveryStatusSubmitted);
                    break;

                case OzMessageDeliveryStatus.Delivered:
                    AddClass(ClassDeliveryStatusDelivered);
                    break;

                case OzMessageDeliveryStatus.Viewed:
                    AddClass(ClassDeliveryStatusViewed);
                    break;

                case OzMessageDeliveryStatus.SubmitFailed:
                    AddClass(ClassDeliveryStatusSubmitFailed);
                    break;

                case OzMessageDeliveryStatus.NotYetSubmitted:
                default:
                    AddClass(ClassDeliveryStatusSending);
                    break;
            }
        }

        /// <summary>
        /// Deleted takes precedence over modified: a message that is both gets only the deleted
        /// class. Existing modifier classes are removed first, so at most one remains.
        /// </summary>
        void InitModifierUsingMessage(OzMessage message)
        {
            removeModifier();

            if (message.IsDeleted)
            {
                AddClass(ClassModifierDeleted);
                return;
            }

            if (message.IsModified)
            {
                AddClass(ClassModifierModified);
                return;
            }
        }

        private const string ClassDeliveryStatusSending = "ChatMessageDeliveryStatusSending";
        private const string ClassDeliveryStatusSubmitted = "ChatMessageDeliveryStatusSubmitted";
        private const string ClassDeliveryStatusSubmitFailed = "ChatMessageDeliveryStatusSubmitFailed";
        private const string ClassDeliveryStatusDelivered = "ChatMessageDeliveryStatusDelivered";
        private const string ClassDeliveryStatusViewed = "ChatMessageDeliveryStatusViewed";

        private const string ClassModifierModified = "ChatMessageModifierModified";
        private const string ClassModifierDeleted = "ChatMessageModifierDeleted";

        public void Update_Sending()
        {
            setDeliveryStatus(ClassDeliveryStatusSending);
        }

        public void Update_Submitted()
        {
            setDeliveryStatus(ClassDeliveryStatusSubmitted);
        }

        public void Update_SubmitFailed()
        {
            setDeliveryStatus(ClassDeliveryStatusSubmitFailed);
        }

        public void Update_Delivered()
        {
            setDeliveryStatus(ClassDeliveryStatusDelivered);
        }

        public void Update_Viewed()
        {
            setDeliveryStatus(ClassDeliveryStatusViewed);
        }

        /// <summary>
        /// Removes all five status classes before adding the new one, so exactly one status class
        /// remains afterward. Does nothing when the indicator is not required.
        /// </summary>
        void setDeliveryStatus(string cssClass)
        {
            if(!_deliveryIndicatorRequired)
            {
                return;
            }

            removeDeliveryStatus();
            AddClass(cssClass);
            RefreshClass();
        }

        void removeDeliveryStatus()
        {
            RemoveClass(ClassDeliveryStatusSending);
            RemoveClass(ClassDeliveryStatusSubmitted);
            RemoveClass(ClassDeliveryStatusSubmitFailed);
            RemoveClass(ClassDeliveryStatusDelivered);
            RemoveClass(ClassDeliveryStatusViewed);

        }

        public void Update_Modified()
        {
            setModifier(ClassModifierModified);
        }

        public void Update_Deleted()
        {
            setModifier(ClassModifierDeleted);
        }

        /// <summary>
        /// Not gated by _deliveryIndicatorRequired; removes both modifier classes before adding
        /// one.
        /// </summary>
        void setModifier(string cssClass)
        {
            removeModifier();
            AddClass(cssClass);
            RefreshClass();
        }

        void removeModifier()
        {
            RemoveClass(ClassModifierModified);
            RemoveClass(ClassModifierDeleted);
        }
    }
}
