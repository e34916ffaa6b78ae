namespace Ozeki
{
    /// <summary>
    /// Represents a GPC (GUI Presentation Component) for profile pictures in the Ozeki framework.
    /// </summary>
    public class OzGPC_ProfilePicture : OzGPC_List
    {
        /// <summary>
        ///  Represents a GPC (GUI Presentation Component) for profile pictures in the Ozeki framework.
        /// If no profile path is provided then it displays a "no profile picture" text.
        /// </summary>
        public OzGPC_ProfilePicture()
        {
            Orientation = OzListItemType.Horizontal;
            // Placeholder text shown in place of a picture when no path is given.
            this.Add_Label("no profile picture", "auto");
            

        }

        /// <summary>
        /// Represents a GPC (GUI Presentation Component) for profile pictures in the Ozeki framework.
        /// If no profile path is provided then it displays a "no profile picture" text
        /// If the profile path is provided then it displays the profile picture on the page.
        /// </summary>

        /// <param name="path"> The path of the profile picture</param>
        public OzGPC_ProfilePicture(string path)
        {
            Orientation = OzListItemType.Horizontal;
            // The same path feeds both a download link and an inline preview of the picture.
            OzGPC_DownloadHyperlink picture = new OzGPC_DownloadHyperlink(path);
            Add(picture);
            OzGPC_PictureSimple picturesimple = new OzGPC_PictureSimple(path);
            Add(picturesimple);



        }
    }
}
