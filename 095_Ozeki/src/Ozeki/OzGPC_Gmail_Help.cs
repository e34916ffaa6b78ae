/*
 * Fixed help panel: the constructor fills this list with a heading, an intro paragraph, and three
 * headed steps, each followed by its screenshot.
 */
namespace Ozeki

{
    public class OzGPC_Gmail_Help : OzGPC_List
    {
        public OzGPC_Gmail_Help()
        {
            OzGPC_Label Title = new OzGPC_Label("<h1>Setting up your Gmail for Ozeki Dialer</h1>");

            OzGPC_Label Intro = new OzGPC_Label("<p align=justify><b>To setup Google Mail for outgoing messages, you need to login to your Gmail account and perform the following steps.</b></p>");
            // Only the intro gets a larger font, 1.5 times the inherited size.
            Intro.CSS.Text.FontSize = "1.5em";
            Intro.CSSUpdate();

            OzGPC_Label Step1 = new OzGPC_Label("<h2>Step 1: Click on 'My account'</h2>");
            OzGPC_Image Picture1 = new OzGPC_Image("Resources/Images/SetGmail/click_MyAccount.png");
            
            OzGPC_Label Step2 = new OzGPC_Label("<h2>Step 2: Choose 'Connected apps and sites'</h2>");
            OzGPC_Image Picture2 = new OzGPC_Image("Resources/Images/SetGmail/click_ConnectedApps.png");

            OzGPC_Label Step3 = new OzGPC_Label("<h2>Step 3: Turn 'Allow less secure apps' ON</h2>");
            OzGPC_Image Picture3 = new OzGPC_Image("Resources/Images/SetGmail/allow_apps.png");
            // Only the final screenshot gets a bottom margin.
            Picture3.CSS.Box.MarginBottom = "12px";
            Picture3.CSSUpdate();

            // Controls are added in display order, so each step heading comes just before its
            // image.
            this.Add(Title);
            this.Add(Intro);
            this.Add(Step1);
            this.Add(Picture1);
            this.Add(Step2);
            this.Add(Picture2);
            this.Add(Step3);
            this.Add(Picture3);
        }
    }
}
