/*
 * Wraps an arbitrary content object in a simple container control, with the content held on the
 * model. On disposal, an enumerable of controls that is not itself a control has each item
 * disposed and is cleared if it is an IList. A single control is disposed, and any other value is
 * dropped.
 */
using System.Collections.Generic;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_ContainerObject_Model), "ContainerSimple")]
    public class OzGPC_ContainerObject : OzGPC
    {
        private OzGPC_ContainerObject_Model Model => base.Model as OzGPC_ContainerObject_Model;

       
        public OzGPC_ContainerObject()
        {
        }

        public OzGPC_ContainerObject(object content) : this()
        {
            Content = content;
        }

        public object Content
        {
            get => Model.Content;
            set => Model.Content = value;
        }

        public override void Dispose()
        {
            if (IsDisposed) { return; }
            lock (SYNC)
            {
                // IsDisposed is checked again inside the lock so two threads racing into Dispose
                // do not both tear down the content.
                if (IsDisposed) { return; }
                if (Content != null)
                {
                   
                    // A control that also enumerates controls takes the single-control branch, so
                    // it disposes itself instead of having its items disposed here.
                    if (Content is IEnumerable<OzGPC> conts && Content is not OzGPC)
                    {
                        foreach (OzGPC cont in conts)
                        {
                            cont?.Dispose();
                        }
                        (conts as System.Collections.IList)?.Clear();
                        conts = null;
                    }
                    else if(Content is OzGPC cont)
                    {
                        cont?.Dispose();
                        cont = null;
                    }
                    else
                    {
                        Content=null;
                    }
                }
                base.Dispose();
            }
        }
    }
}
