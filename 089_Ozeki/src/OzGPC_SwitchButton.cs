/*
 * A two-state switch input whose on/off state lives on its model as the string "checked" or null,
 * with IsChecked turning that into a bool. When a client action named "OnChange" arrives with a
 * "checked" parameter, the state is updated first. Then either the switch-on or switch-off event
 * is raised, and after it the general input value change. ToString and CompareTo both work only
 * from this state.
 */
namespace Ozeki
{
    /// <summary>Represents custom design SwitchButton component</summary>
    [OzA_NiceTypeName("Switch button")]
    [OzA_SelectableInput(typeof(bool))]
    [OzA_Model(typeof(OzGPC_SwitchButton_Model), "SwitchButton")]
    public class OzGPC_SwitchButton : OzGPC_Input<bool>
    {
        # region Properties

        public new OzGPC_SwitchButton_Model Model => base.Model as OzGPC_SwitchButton_Model;

        public bool IsChecked
        {
            // Reads as true only for the exact string "checked"; null or any other text reads as
            // false.
            get => Model.IsChecked == "checked";
            set
            {
                // The model's GetHTML writes this string into the checkbox markup, so setting it
                // here decides how the switch renders.
                if (value)
                    Model.IsChecked = "checked";
                else
                    Model.IsChecked = null;
            }
        }

        # endregion Properties

        # region Events

        /// <summary>The event is invoked if the value is true.</summary>
        public event System.EventHandler<OzAjaxUpdateArgs> OnSwitchOn;

        /// <summary>The event is invoked if the value is false.</summary>
        public event System.EventHandler<OzAjaxUpdateArgs> OnSwitchOff;

        # endregion Events

        public OzGPC_SwitchButton()
        {
            // New switches start in the on state.
            IsChecked = true;
            AddClass("SwitchButton");
            JS.Script.InitScript();
            JS.Script.OnClick.Function.IsStopPropagation = true;
            JS.Script.OnClick.Function.SendDefault = false;
        }

        public override void OnClientActionReceived(OzHttpRequestParams request)
        {
            // All three checks must pass; any other action, or an OnChange without "checked", is
            // ignored and no event fires.
            if (request.RequestParamList.ContainsKey("ca") &&
                request.RequestParamList["ca"] == "OnChange" &&
                request.RequestParamList.ContainsKey("checked"))
            {
                // Convert.ToBoolean accepts "true" or "false" in any letter case and throws
                // FormatException for other text.
                IsChecked = System.Convert.ToBoolean(request.RequestParamList["checked"]);

                OzAjaxUpdateArgs args = new OzAjaxUpdateArgs(request);

                if (IsChecked)
                    CallOnSwitchOn(args);
                else
                    CallOnSwitchOff(args);

                CallOnInputValueChange(args);
            }
        }

        void CallOnSwitchOn(OzAjaxUpdateArgs args) => OnSwitchOn.Raise(this, args);
        void CallOnSwitchOff(OzAjaxUpdateArgs args) => OnSwitchOff.Raise(this, args);

        public override string ToString()
        {
            if (IsChecked)
                return "On";
            else
                return "Off";
        }

        /// <summary>
        /// Returns -1 for null and 1 for non-switch objects.
        /// </summary>
        public override int CompareTo(object obj)
        {
            if (obj == null)
                return -1;

            if (obj is OzGPC_SwitchButton)
                return ((obj as OzGPC_SwitchButton).IsChecked).CompareTo(this.IsChecked);

            return 1;
        }
    }
}
