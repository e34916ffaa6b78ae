using System;
namespace Ozeki
{
    /// <summary>
    /// A single type selector GPC object
    /// </summary>
    public class OzGPC_TypeSelector_Button : OzGPC_List
    {

        public Type T { get; set; }
        /// <summary>
        /// GPC object that describes the selected entity's type
        /// </summary>
        /// <param name="t">Selected Type</param>
        /// <param name="label">Label for the selected type</param>
        /// <param name="iconpath">Path to icon describing the type</param>
        public OzGPC_TypeSelector_Button(Type t, string label, string iconpath) : base()
        {
            Orientation = OzListItemType.Vertical;
            ItemDistance = "0";

            T = t;

            // The loading image is prepended to the default click handler, so it shows before the
            // existing click script runs.
            JS.Script.InitScript(OzScriptType.OnClick);
            var js = JS.Script.OnClick.Function.Default;
            JS.Script.OnClick.Function = new OzJSFunction("LoadingImage(this); " + js);

            // A leading slash makes the icon path absolute from the site root; iconpath should
            // therefore not start with one.
            var _img = new OzGPC_Image("/" + iconpath) { Class = "entity-button-image" };

            var _label = new OzGPC_Label(label) { Class = "entity-button-text" };


            Add(_img);
            Add(_label);

            this.AddClass("entity-button");
        }
    }
}
