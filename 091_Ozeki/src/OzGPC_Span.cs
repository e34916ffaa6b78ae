/*
 * A container component whose model renders it inside a span tag.
 */
using System;

namespace Ozeki
{
    [OzA_Model(typeof(OzGPC_Span_Model), "Span")]
    public class OzGPC_Span : OzGPC_Container
    {
        public OzGPC_Span()
        {

        }

        public OzGPC_Span(OzGPC content) : base(content)
        { }
    }
}
