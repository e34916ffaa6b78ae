namespace Ozeki
{
    /// <summary>
    /// The script of one browser event. By default it reports the event to the server with
    /// clientAction; Custom runs before it, and a function made from a script runs that script
    /// alone.
    /// </summary>
    public class OzJSFunction
    {
        /// <summary>
        /// Script run before the report to the server.
        /// </summary>
        public string Custom { get; set; }

        /// <summary>
        /// Whether the event is reported to the server.
        /// </summary>
        public bool SendDefault { get; set; } = true;

        /// <summary>
        /// Stops the event from reaching the enclosing elements.
        /// </summary>
        public bool IsStopPropagation { get; set; }

        /// <summary>
        /// The report to the server, set by the script that owns the function.
        /// </summary>
        public string Default { get; set; }

        public OzJSFunction()
        {
        }

        /// <summary>
        /// A function that runs only the given script.
        /// </summary>
        public OzJSFunction(string script)
        {
            Custom = script;
            SendDefault = false;
        }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(Custom))
            {
                sb.Append(Custom);
                if (!Custom.TrimEnd().EndsWith(";"))
                    sb.Append(';');
            }
            if (SendDefault && !string.IsNullOrEmpty(Default))
                sb.Append(' ').Append(Default);
            if (IsStopPropagation)
                sb.Append(" event.stopPropagation();");
            return sb.ToString().Trim();
        }
    }
}
