using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Ozeki
{
    /// <summary>
    /// The event handler attributes of a component, one script per event type. The component
    /// writes them into its element when it renders.
    /// </summary>
    public class OzJavaScript : IDisposable
    {
        private OzGPC _owner;

        public ConcurrentDictionary<OzScriptType, OzScript> Scripts { get; private set; } = new ConcurrentDictionary<OzScriptType, OzScript>();

        public OzJavaScript(OzGPC owner)
        {
            _owner = owner;
            owner?.AttachScript(this);
        }

        /// <summary>
        /// Adds the script of an event type, reporting the event to the server, or running
        /// jsFunction when given. An existing script of the type is kept and returned.
        /// </summary>
        public OzScript InitScript(OzScriptType type = OzScriptType.OnClick, string jsFunction = null)
        {
            return Scripts.GetOrAdd(type, t => new OzScript(t, _owner, jsFunction));
        }

        /// <summary>
        /// An onclick script that runs jsFunction.
        /// </summary>
        public OzScript InitScript(string jsFunction)
        {
            return InitScript(OzScriptType.OnClick, jsFunction);
        }

        public void RemoveScript(OzScriptType type)
        {
            Scripts.TryRemove(type, out _);
        }

        /// <summary>
        /// A script asked for before InitScript is made empty: it reports nothing to the server
        /// until its function says so (SendDefault).
        /// </summary>
        private OzScript get(OzScriptType type)
        {
            return InitScript(type, string.Empty);
        }

        public OzScript OnMouseEnter => get(OzScriptType.OnMouseEnter);
        public OzScript OnMouseLeave => get(OzScriptType.OnMouseLeave);
        public OzScript OnMouseDown => get(OzScriptType.OnMouseDown);
        public OzScript OnClick => get(OzScriptType.OnClick);
        public OzScript OnDoubleClick => get(OzScriptType.OnDoubleClick);
        public OzScript OnMouseUp => get(OzScriptType.OnMouseUp);
        public OzScript OnMouseOver => get(OzScriptType.OnMouseOver);
        public OzScript OnMouseOut => get(OzScriptType.OnMouseOut);
        public OzScript OnKeyUp => get(OzScriptType.OnKeyUp);
        public OzScript OnKeyDown => get(OzScriptType.OnKeyDown);
        public OzScript OnKeyPress => get(OzScriptType.OnKeyPress);
        public OzScript OnFocus => get(OzScriptType.OnFocus);
        public OzScript OnFocusOut => get(OzScriptType.OnFocusOut);
        public OzScript OnChange => get(OzScriptType.OnChange);
        public OzScript OnBlur => get(OzScriptType.OnBlur);
        public OzScript OnContextMenu => get(OzScriptType.OnContextMenu);
        public OzScript OnInput => get(OzScriptType.OnInput);

        /// <summary>
        /// All attributes separated by spaces, in event type order; null without scripts.
        /// </summary>
        public override string ToString()
        {
            if (Scripts.IsEmpty)
                return null;
            return string.Join(" ", Scripts.OrderBy(x => x.Key).Select(x => x.Value.ToString()));
        }

        public void Dispose()
        {
            Scripts.Clear();
            _owner = null;
        }
    }
}
