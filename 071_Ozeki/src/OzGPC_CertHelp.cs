/*
 * Builds a static help panel for managing trusted root certificates on Windows. It covers
 * importing certificates into the Trusted Root Certification Authorities store through the
 * Management Console, then setting trusted-root policy through the Group Policy Object Editor. The
 * constructor adds a section title, seven steps that each pair a 16px label with a screenshot, and
 * a closing label. addStep adds each step's label and image, and setImageCss styles the image. The
 * label texts contain HTML tags such as strong, em and br for emphasis and line breaks.
 */
using System;
using System.IO;

namespace Ozeki
{
    public class OzGPC_CertHelp : OzGPC_List
    {
        public OzGPC_CertHelp()
        {
            var descr = @"To <strong>add certificates to the Trusted Root Certification Authorities</strong> store for a <strong>local computer</strong>, from the WinX Menu in Windows 10/8.1, open Run box, type mmc and hit Enter to open the Microsoft Management Control.";
            var lb = new OzGPC_SectionTitle("Manage Trusted Root Certificates in Windows", descr);
            Add(lb);

            addStep(@"Press the File menu link and select Add/Remove Snap-in. Now under Available snap-ins, click <strong>Certificates</strong>, and then click Add.", "1_step.png");
            addStep(@"Click OK. In the next dialog box, select <em>Computer account</em> and then on Next.", "2_step.png");
            addStep(@"Now select <em>Local computer</em> and click on Finish.", "3_step.png");
            addStep(@"Now, back in MMC, in the console tree, double-click on <em>Certificates</em> and then right-click on<em>Trusted Root Certification<br>Authorities Store</em>. Under <em>All tasks</em>, select <em>Import</em>.", "4_step.png");
            addStep(@"The Certificate Import Wizard will open.", "5_step.png");
            addStep(@"Follow the instructions in the wizard to complete the process.<br><br>Now let us see how to configure and <strong>manage trusted root certificates</strong> for a <strong>local computer</strong>. Open MMC and press the<br>File menu link and select Add/Remove Snap-in. Now under Available snap-ins, click <strong>Group Policy Object Editor</strong>,and then<br>click Add. Select the computer whose local GPO you want to edit, and click Finish / OK.", "6_step.png");
            addStep(@"Now, back in the MMC console tree, navigate to Local Computer Policy > Computer Configuration > Windows Settings ><br>Security Settings. Next <em>Public Key Policies</em>. Double-click <em>Certificate Path Validation Settings</em>, and then select the Stores tab.<br><br>Here, select the Define these policy settings, Allow user trusted root CAs to be used to<br>validate certificates and Allow users to trust peer trust certificates check boxes.", "7_step.png");

            // The closing note has no image, so it is added directly. Its 25px bottom margin keeps
            // space below the last item of the panel.
            var descr5 = @"Finally under Root Certificate stores, select the root CAs that the client computers can trust and click OK.";
            var lbl5 = Add(new OzGPC_Label(descr5, "16px"));
            lbl5.CSS.Box.MarginBottom = "25px";
            lbl5.CSSUpdate();
        }

        /// <summary>
        /// Adds the description label first, then the image only when a path is given. A null or
        /// empty path makes the step text only.
        /// </summary>
        void addStep(string description, string imagePath = null)
        {
            var lbl = Add(new OzGPC_Label(description, "16px"));


            if (string.IsNullOrEmpty(imagePath))
            {
                return;
            }

            var images = Add(new OzGPC_Image(imagePath));
            setImageCss(images);
        }

        /// <summary>
        /// Images fill the panel width but stop at 480px, with a 1px grey border and an 18px left
        /// indent lining them up under the step text. CSSUpdate applies the changed styles to the
        /// component.
        /// </summary>
        void setImageCss(OzGPC gpc)
        {
            gpc.CSS.Box.Width = "100%";
            gpc.CSS.Box.MaxWidth = "480px";
            gpc.CSS.Border.Border = "1px solid #cecece";
            gpc.CSS.Box.MarginLeft = "18px";
            gpc.CSSUpdate();
        }
    }
}
