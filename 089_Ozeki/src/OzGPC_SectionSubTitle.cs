/*
 * A subtitle block made of two containers, one for the title and one for extra information. Both
 * are stored on OzGPC_SectionSubTitle_Model, which renders them in that order. The parameterless
 * constructor runs first to create the containers, because Title and Information read and write
 * their Content.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_SectionSubTitle_Model), "SectionSubTitle")]
    public class OzGPC_SectionSubTitle : OzGPC
    {
        public OzGPC_SectionSubTitle_Model Model => base.Model as OzGPC_SectionSubTitle_Model;

        /// <summary>
        /// Returns a new list holding only this stylesheet, so the base class's head elements are
        /// not included.
        /// </summary>
        protected override List<OzHtmlHead> HeadElements()
        {
            return new List<OzHtmlHead> { new OzHtmlHead_CSS("SectionSubTitle/SectionSubTitle.css") };
        }

        public OzGPC_SectionSubTitle()
        {
            TitleContainer = new OzGPC_Container();
            TitleContainer.Class = "SectionSubTitle";
            InformationContainer = new OzGPC_Container();
            InformationContainer.Class = "SectionSubTitleInformation";
        }

        public OzGPC_SectionSubTitle(string label) : this()
        {
            Title = new OzGPC_Label(label);
            Title.Class = "SectionSubTitleText";
        }

        /// <summary>
        /// The passed component is used as is, except that the Title setter replaces its Class with
        /// "SectionSubTitleText".
        /// </summary>
        public OzGPC_SectionSubTitle(OzGPC ozgpc) : this()
        {
            Title = ozgpc;
        }

       
        public OzGPC Title
        {
            get
            {
                return TitleContainer.Content;
            }

            // Null is ignored and the current title stays; any other value gets the title text
            // class.
            set
            {
                if (value == null)
                {
                    return;
                }
                TitleContainer.Content = value;
                TitleContainer.Content.Class = "SectionSubTitleText";
            }
        }


        public OzGPC Information
        {
            get
            {
                return InformationContainer.Content;
            }
            // Unlike Title, the value is handed to the container without a null check.
            set
            {
                InformationContainer.Content = value;
            }
        }

        public OzGPC_Container TitleContainer
        {
            get
            {
                return Model.TitleContainer;
            }
            // Private, so the containers made in the constructor can't be swapped from outside;
            // values go straight to the model, which renders and indexes them.
            private set
            {
                Model.TitleContainer = value;
            }
        }

        public OzGPC_Container InformationContainer
        {
            get
            {
                return Model.InformationContainer;
            }
            private set
            {
                Model.InformationContainer = value;
            }
        }

        public override void Dispose()
        {
            if (this.IsDisposed)
            {
                return;
            }

            lock (this.SYNC)
            {
                if (this.IsDisposed)
                {
                    return;
                }

                // Each content is disposed before its container, and the base component last.
                if (Title != null)
                {
                    Title.Dispose();
                    Title = null;
                }

                if (TitleContainer != null)
                {
                    TitleContainer.Dispose();
                    TitleContainer = null;
                }

                if (Information != null)
                {
                    Information.Dispose();
                    Information = null;
                }

                if (InformationContainer != null)
                {
                    InformationContainer.Dispose();
                    InformationContainer = null;
                }

                base.Dispose();
            }
        }
    }
}
