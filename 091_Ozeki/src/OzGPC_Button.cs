/*
 * Defines a clickable GUI button whose label is kept in its OzGPC_Button_Model and whose look is
 * set by CSS class strings. Each constructor sets the label, applies the default class and
 * prepares an OnClick script. When a browser reports a click, the server passes it on only while
 * the button is enabled.
 */
namespace Ozeki
{
		/// <summary>
		/// A simple button for GUI.
		/// </summary>
		[OzA_Model(typeof(OzGPC_Button_Model),"Button")]
		public class OzGPC_Button : OzGPC
		{
			/// <summary>
			/// Each constant is a value for Class. The coloured variants hold two space-separated
			/// CSS class names, so both the colour class and the shared OzControlButton class
			/// apply.
			/// </summary>
			public const string DefaultButton = "OzButton";
			public const string ControlButton = "OzControlButton";
			public const string BlueControlButton = "OzBlueControlButton OzControlButton";
			public const string GrayControlButton = "OzGrayControlButton OzControlButton";
			public const string RedControlButton = "OzRedControlButton OzControlButton";
			public const string GreenControlButton = "OzGreenControlButton OzControlButton";
			public const string OrangeControlButton = "OzOrangeControlButton OzControlButton";
			public const string PurpleControlButton = "OzPurpleControlButton OzControlButton";
			public const string AzureControlButton = "OzAzureControlButton OzControlButton";
			public const string AquaControlButton = "OzAquaControlButton OzControlButton";

			protected OzGPC_Button_Model Model { get { return base.Model as OzGPC_Button_Model; } }

			public OzGPC_Button ( ) : this("")
			{
			}

			public OzGPC_Button ( string label )
			{
				Label = label;
				Class = OzGPC_Button.DefaultButton; 
				JS.Script.InitScript ( OzScriptType.OnClick );
			}

			public OzGPC_Button ( string label, string width ) : this(label)
			{
				// The width is set on the box style and CSSUpdate is called afterwards so the
				// change takes effect. Center follows the same set-then-update order.
				CSS.Box.Width = width;
				CSSUpdate();
			}

			/// <summary>
			/// Called on your server when a browser raises OnClick event for this button. Note that
			/// this component must return OzEventPropagation.Continue in this
			/// method to let the event into your specialization.
			/// </summary>
			public override OzEventPropagation CallOnClick ( OzAjaxUpdateArgs e )
			{
				// Enabled is nullable and null counts as disabled. Only an explicit true lets the
				// click reach overrides; anything else returns Kill.
				if(Enabled ?? false)
					return OzEventPropagation.Continue;
				return OzEventPropagation.Kill;
			}

			// Controls how your button shows.
			public string Label
			{
				get { return Model.Label; }
				set { Model.Label = value; }
			}

			public void Center()
			{
				// Auto left and right margins center the box horizontally, and the text alignment
				// centers the label inside it.
				CSS.Box.MarginLeft = "auto";
				CSS.Box.MarginRight = "auto";
				CSS.Text.TextAlign = TextAlign.Center;
				CSSUpdate();
			}

            public override string ToString()
            {
                return this.Label;
            }


        }
}
