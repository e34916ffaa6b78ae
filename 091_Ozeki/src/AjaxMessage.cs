namespace Ozeki
{
    /// <summary>
    /// One item of an answer to the browser: what to do (Type), with which component (ID), the
    /// HTML, script or style (Data), and its place in the answer (Index).
    /// </summary>
    public class AjaxMessage
    {
        public AjaxMessageType Type { get; set; }
        public string ID { get; set; }
        public string Data { get; set; }
        public int Index { get; set; }

        public AjaxMessage()
        {
        }

        public AjaxMessage(AjaxMessageType type, string id, string data)
        {
            Type = type;
            ID = id;
            Data = data;
        }
    }
}
