namespace Ozeki
{
    /// <summary>
    /// An input of type submit.
    /// </summary>
    public class OzGPC_Submit_Model : OzGPC_Input_Model
    {
        /// <summary>
        /// "submit" sends the form; "button" only raises its click.
        /// </summary>
        public string InputType { get; set; } = "submit";

        protected override string GetHTML(string type, OzHttpRequestParams req = null)
        {
            return base.GetHTML(InputType, req);
        }
    }
}
