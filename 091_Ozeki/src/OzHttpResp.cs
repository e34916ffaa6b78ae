using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace Ozeki
{
    /// <summary>
    /// What one request sends back besides the page: component updates, scripts to run and head
    /// elements, in the order they were added. The web server writes it to the browser as a JSON
    /// list of {type, id, data} items.
    /// </summary>
    public class OzHttpResp
    {
        private readonly List<AjaxMessage> _items = new List<AjaxMessage>();
        private readonly List<OzHtmlHead> _heads = new List<OzHtmlHead>();
        private int _index;

        /// <summary>
        /// A reply that is a document of its own (an API's JSON) rather than GUI updates: its
        /// content type and text, which the filter that made it writes to the client.
        /// </summary>
        public string ContentType { get; set; }
        public string Body { get; set; }

        /// <summary>
        /// A new response that nobody reads, for calls that need one outside a request.
        /// </summary>
        public static OzHttpResp Empty
        {
            get { return new OzHttpResp(); }
        }

        /// <summary>
        /// The source with the JS version appended, so browsers fetch it again after an update.
        /// </summary>
        public static string VersionedSource(string source)
        {
            if (string.IsNullOrEmpty(source))
                return source;
            return source + (source.Contains("?") ? "&" : "?") + "v=" + CyneTra.JSVersion;
        }

        private void add(AjaxMessageType type, string id, string data)
        {
            lock (_items)
                _items.Add(new AjaxMessage { Type = type, ID = id, Data = data, Index = _index++ });
        }

        public void ExecuteInCurrentResponse(string script)
        {
            if (string.IsNullOrEmpty(script))
                return;
            add(AjaxMessageType.Execute, null, script);
        }

        public void AddAjaxUpdate(string id, string html)
        {
            lock (_items)
                _items.RemoveAll(x => x.Type == AjaxMessageType.Update && x.ID == id);
            add(AjaxMessageType.Update, id, html);
        }

        public void AddStyle(string id, string json)
        {
            add(AjaxMessageType.Style, id, json);
        }

        public void NavigateTo(string url)
        {
            ExecuteInCurrentResponse("window.location.href=" + JsonSerializer.Serialize(url ?? "") + ";");
        }

        public void Alert(string text)
        {
            ExecuteInCurrentResponse("alert(" + JsonSerializer.Serialize(text ?? "") + ");");
        }

        public void AddHead(OzHtmlHead head)
        {
            if (head == null)
                return;
            lock (_heads)
                if (!_heads.Contains(head))
                    _heads.Add(head);
        }

        public void AddHead(IEnumerable<OzHtmlHead> heads)
        {
            if (heads == null)
                return;
            foreach (var head in heads)
                AddHead(head);
        }

        public List<OzHtmlHead> GetHeads()
        {
            lock (_heads)
                return _heads.ToList();
        }

        public List<AjaxMessage> GetAjaxUpdateItems()
        {
            lock (_items)
                return _items.ToList();
        }

        public bool IsEmpty
        {
            get { lock (_items) return _items.Count == 0; }
        }

        public void Clear()
        {
            lock (_items)
                _items.Clear();
        }

        /// <summary>
        /// The items as the JSON list the browser script reads.
        /// </summary>
        public string ToJson()
        {
            var list = GetAjaxUpdateItems().OrderBy(x => x.Index).Select(x => new Dictionary<string, string>
            {
                { "type", x.Type.ToString() },
                { "id", x.ID },
                { "data", x.Data }
            });
            return JsonSerializer.Serialize(list);
        }
    }
}
