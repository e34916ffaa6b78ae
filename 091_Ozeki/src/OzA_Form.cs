/*
 * Display attribute describing how a member appears on a form: its label and label position, tab
 * page and group box placement, helper texts after it, below it or in a popup, CSS classes, and
 * enable, nullable and visibility flags. Every constructor ends up running the private init, which
 * fixes the defaults, and the named constructors then set fields on top of it. The long
 * constructor chains to the name constructor first, so its explicit arguments, including a null
 * label, replace whatever that constructor set.
 */
using System;

namespace Ozeki
{
    [Serializable]
    [AttributeUsage(AttributeTargets.All)]
    public class OzA_Form : OzA_AttributeDisplay
    {
        public enum DisplayMode : byte { Force, AllowOverride, ParentLevel, ThisLevel, New, ReadonlyContent, Partial }
        public const string LabelEmpty   = "_EMPTY_";

        public bool     HideIfEmpty{get;set;}
        /// <summary>
        /// Keeps the name given to the name constructor even if Name is changed later; the
        /// parameterless constructor leaves it null.
        /// </summary>
        public string OriginalName{ get; private set; }
        public string Label { get; set; }

        public string GroupBox { get; set; }
        public bool GroupBoxHidden { get; set; }
        public DisplayMode GroupBoxMode { get; set; }
        public DisplayMode TabpageMode { get; set; }
        public string TabPage { get; set; }
        public Type TargetPageType { get; set; }
        public bool Enable { get; set; }
        public bool Nullable  { get; set; }
        public OzA.LabelPosition LabelPosition { get; set; }
        public OzA.BelowType BelowType { get; set; }
        public Type      InputContainerType {get;set;}

        public string CSSLabel {get;set;}
        public string Popup { get; set; }
        public string Below { get; set; }
        public string CSSBelow { get; set; }
        public string After { get; set; }
        public string CSSAfter { get; set; }
        public string Description { get; set; }
        public OzVisibility Visibility { get; set; }

        public OzA_Form()
        {
            init();
        }

        /// <summary>
        /// init clears Label to null, so this check always passes and Label starts equal to the
        /// name, e.g. OzA_Form("Port") has Label "Port".
        /// </summary>
        public OzA_Form(string name) : base(name)
        {
            OriginalName = name;
            init();
            if (string.IsNullOrEmpty(Label))
                Label = name;
        }

        /// <summary>
        /// Defaults applied by every constructor: enabled, visible, not nullable, label before
        /// middle right, below text under the input, and AllowOverride for both tab page and group
        /// box modes. Order, Type and CSSStyle are left as the base init set them.
        /// </summary>
        private void init()
        {
            HideIfEmpty           = false;
            Label = null;
            GroupBox = null;
            TabPage = null;
            TabpageMode           = DisplayMode.AllowOverride;
            Popup = null;
            Below = null;
            After = null;
            Description = null;
            Enable = true;
            InitParameters = null;
            GroupBoxMode = DisplayMode.AllowOverride;
            LabelPosition = OzA.LabelPosition.Before_middle_right;
            BelowType = OzA.BelowType.UnderInput;
            InputContainerType = null;
            Visibility = OzVisibility.Visible;
            GroupBoxHidden = false;
            Nullable = false;
        }
       
        /// <summary>
        /// Runs this(name) first, so the Label set there is overwritten by the label argument;
        /// passing null for label leaves Label null rather than equal to the name.
        /// </summary>
        public OzA_Form(string name,
                        Type   type,
                        string tabpage,
                        string groupbox,
                        bool   groupboxClosed,
                        string description,
                        string label,
                        OzA.LabelPosition labelPosition,
                        string afterlabel,
                        string belowlabel,
                        string popuplabel,
                        int    order,
                        string css,
                        object[] initparams) : this(name)
        {
            Type                   = type; 
            TabPage = tabpage;
            GroupBox = groupbox;
            GroupBoxHidden = groupboxClosed;
            Description = description;
            Label = label;
            LabelPosition = labelPosition;
            After = afterlabel;
            Below = belowlabel;
            Popup = popuplabel;
            Order                  = order;
            CSSStyle               = css;
            InitParameters         = initparams;
        }
    }
}
