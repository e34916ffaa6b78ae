namespace Ozeki
{
    /// <summary>
    /// One event handler attribute of an element, such as onclick.
    /// </summary>
    public class OzScript
    {
        public OzScriptType Type { get; private set; }

        private OzJSFunction _function;

        public OzJSFunction Function
        {
            get { return _function; }
            set
            {
                _function = value ?? new OzJSFunction();
                if (string.IsNullOrEmpty(_function.Default))
                    _function.Default = _default;
            }
        }

        private readonly OzGPC _owner;
        private string _default;

        public OzScript(OzScriptType type, OzGPC owner, string jsFunction = null)
        {
            Type = type;
            _owner = owner;
            _default = defaultScript();
            Function = jsFunction == null ? new OzJSFunction() : new OzJSFunction(jsFunction);
        }

        private string defaultScript()
        {
            return "clientAction('" + _owner?.ID + "', 'ca=" + Type + "');";
        }

        /// <summary>
        /// The HTML attribute name of the event.
        /// </summary>
        public string AttributeName
        {
            get
            {
                switch (Type)
                {
                    case OzScriptType.OnDoubleClick:
                        return "ondblclick";
                    default:
                        return Type.ToString().ToLowerInvariant();
                }
            }
        }

        /// <summary>
        /// The attribute text, for example onclick="clientAction('gpc1', 'ca=OnClick');".
        /// </summary>
        public override string ToString()
        {
            // The owner's ID may have changed since the script was made.
            string current = defaultScript();
            if (Function != null && Function.Default == _default)
                Function.Default = current;
            _default = current;
            string script = Function == null ? "" : Function.ToString();
            return AttributeName + "=\"" + script.Replace("\"", "&quot;") + "\"";
        }
    }
}
