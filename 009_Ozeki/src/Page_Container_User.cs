using ShowerMat;

namespace Ozeki
{
    public class Page_Container_User : OzGPC_Container
    {
        /// <summary>
        /// the user that is displayed on this page at the moment
        /// </summary>
        private OzC C;

        /// <summary>
        /// Initializes a new instance of the <see cref="Page_Container_User"/> class.
        /// </summary>
        public Page_Container_User()
        {
            CSS.Box.Width = "100%";

            CSSUpdate();
        }

        /// <summary>
        /// Creates the content of this page container which will be the displayed item.
        /// </summary>
        /// <param name="r">
        /// the circumstances of the http request to be fulfilled
        /// </param>
        public override void IndexB(OzHttpRequestParams r)
        {
            // Content is rebuilt only when the session's user differs from the cached one, so
            // repeated requests by the same user reuse the existing content.
            if(C != null && r.Session.UserID == C.ID)
            {
                base.IndexB(r);
                return;
            }

            // The lookup result replaces the cached user even when it is null, so a failed lookup
            // forces a new lookup on the next request.
            C = OzConnectionManager.Instance[r.Session.UserID];

            if(C == null)
            {
                // The message names the session's user ID because C is null here.
                Content = new OzGPC_Label(new TH("Cannot find user " + r.Session.UserID));
                base.IndexB(r);
                return;
            }

            Content = CreateContentForUser(r, C);
            base.IndexB(r);
        }

        /// <summary>
        /// Creates the content of this user page. Only this method, not IndexB, should be overridden in application code.
        /// Content may not be modified in this method.
        /// </summary>
        /// <param name="r">
        /// what we are working with
        /// </param>
        /// <param name="C">
        /// the subject of this method
        /// </param>
        /// <returns>
        /// the content of this user page
        /// </returns>
        protected virtual OzGPC CreateContentForUser(OzHttpRequestParams r, OzC C)
        {
            return new OzGPC_Label("Content not created for user " + C.ID);
        }

        /// <summary>
        /// Disposes the instance.
        /// </summary>
        public override void Dispose()
        {
            if(IsDisposed)
                                            return;

            // Content and the cached user are released before taking the lock, so base disposal
            // runs after them.
            if(Content != null)
                Content.Dispose();

            Content = null;
            C = null;

            lock(SYNC)
            {
                // Checked again under SYNC so that, of two concurrent Dispose calls, only one
                // reaches base.Dispose.
                if(IsDisposed)
                    return;

                base.Dispose();
            }
        }
    }
}
