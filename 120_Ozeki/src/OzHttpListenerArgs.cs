using System;

namespace Ozeki
{
    /// <summary>
    /// An object of OzHttpListenerArgs type is raised to create a handled data object that holds information of a a well-defined interaction of OzHttpListener and holds information of the provided and requested information of the associated server communication (procedure) and its relating context communication.
    /// </summary>
    public class OzHttpListenerArgs : EventArgs
    {
        /// <summary>Gets the (last) handled OzHttpListener context.</summary>
        /// <value>The context.</value>
        public IOzHttpListenerContext Context { get; private set; }

        /// <summary>Gets the (last) handled (related) OzHttpListener object.</summary>
        /// <value>The (last) handled (related) OzHttpListener object.</value>
        public IOzHttpListener Listener { get; private set; }

        /// <summary>Initializes a new instance of the <see cref="OzHttpListenerArgs" /> class.</summary>
        /// <param name="ctx">
        /// <para> The (last) related OzHttpListenerContext object. </para>
        /// <para>
        /// The presumably non-<see langword="null" /> (at best) value for the <paramref name="ctx" /> parameter defines the related content of this event arguments object.
        /// </para>
        /// </param>
        /// <param name="listener">
        /// <para> The (last) related and handled OzHttpListener object. </para>
        /// </param>
        public OzHttpListenerArgs(IOzHttpListenerContext ctx, IOzHttpListener listener)
        {
            // Both values are stored as given, and neither is checked for null.
            this.Context = ctx;
            this.Listener = listener;
        }
    }
}
