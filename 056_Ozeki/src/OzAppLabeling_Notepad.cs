/*
 * Supplies fixed brand, product, contact and description text for the Notepad app, and ties it to
 * OzAppNotepad through AppType. One shared instance is exposed through Instance. OzAppNotepad
 * passes that instance as the init parameter of the About page, both in its menu and in its
 * sitemap, so both About entries show the same labeling.
 */
namespace Ozeki
{
    using System;

    /// <summary>
    /// Represents a application labeling notepad.
    /// </summary>
    public class OzAppLabeling_Notepad : OzAppLabeling
    {
        #region Fields (2)

        private static readonly Object _sync = new Object();
        private static OzAppLabeling_Notepad _instance;

        #endregion Fields

        #region Properties (5)

        /// <summary>
        /// Gets the name of the brand.
        /// </summary>
        /// <value>The name of the brand.</value>
        public override string BrandName
        {
            get
            {
                return "OZEKI";
            }
        }

        /// <summary>
        /// Gets the name of the product.
        /// </summary>
        /// <value>The name of the product.</value>
        public override string ProductName
        {
            get
            {
                return "Notepad";
            }
        }

        /// <summary>
        /// Gets the type of the application.
        /// </summary>
        /// <value>The type of the application.</value>
        public override Type AppType
        {
            get { return typeof(OzAppNotepad); }
        }

        /// <summary>
        /// Gets the website.
        /// </summary>
        /// <value>The website.</value>
        public override string Website
        {
            get
            {
                return "www.vendor.example";
            }
        }

        /// <summary>
        /// Gets the email.
        /// </summary>
        /// <value>The email.</value>
        public override string Email
        {
            get
            {
                return "info@vendor.example";
            }
        }

        /// <summary>
        /// Gets the product description.
        /// </summary>
        /// <value>The product description.</value>
        public override string ProductDescription
        {
            get { return "Ozeki Notepad is a simple notepad in the browser. It is a plain text editor built entirely with HTML, CSS and JavaScript."; }
        }

        public static OzAppLabeling_Notepad Instance
        {
            get
            {
                // Double-checked lock: the outer test avoids locking once the instance exists, and
                // the inner test stops two racing threads from each constructing one.
                if (_instance == null)
                {
                    lock (_sync)
                    {
                        if (_instance == null)
                        {
                            _instance = new OzAppLabeling_Notepad();
                        }
                    }
                }

                return _instance;
            }
        }

        #endregion Properties

        #region Constructors (1)

        /// <summary>
        /// Private, so Instance is the only way to obtain a labeling object.
        /// </summary>
        private OzAppLabeling_Notepad()
        {
        }

        #endregion Constructors
    }
}
