using Ozeki.CommunicationQualityTesting;
using Ozeki.Media;
using Ozeki.VoIP;

#if CLIENT
using Ozeki.CommunicationQualityTesting.Client;
#else
using Ozeki.CommunicationQualityTesting.Host;
#endif

namespace Ozeki
{
    public class OzGPC_RecordingProtectedInfo : OzGPC_List
    {
        #region Constructors
        public OzGPC_RecordingProtectedInfo(bool isProtected)
            : base()
        {
            Orientation = OzListItemType.Horizontal;
            ItemDistance = "5px";

            CSS.Box.AlignItems = BoxAlignItems.Center;
            CSSUpdate();

            Init(isProtected);
        }
        #endregion

        #region Methods

        private void Init(bool isProtected)
        {
            if (isProtected == false) { return; }

            this.Add_Label("This recording is protected", "auto", "auto");

            var questionMarkImage = new OzGPC_Image("question.svg");
            questionMarkImage.CSS.Box.Width = "20px";
            questionMarkImage.CSS.Box.Height = "20px";
            questionMarkImage.CSSUpdate();

            OzGPCEx_ToolTip.AddToolTip(questionMarkImage,
                "This recording is protected. It means it won't be deleted by the automatic cleanup process and needs to be deleted manually.");

            Add(questionMarkImage);
        }
        #endregion
    }
}
