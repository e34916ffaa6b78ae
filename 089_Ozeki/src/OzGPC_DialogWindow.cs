/*
 * Dialog window with a title icon, a content list, an optional type icon and a row of buttons, all
 * stored on the model for rendering and indexing. Construction sets the window and close classes,
 * builds a right-aligned horizontal button list and a title icon, then adds an Ok button. Buttons
 * added through AddButton get a hideDialog click script, and DialogType creates, changes or
 * disposes the type icon.
 */
using System.Collections.Generic;

namespace Ozeki
{
	[OzA_Model(typeof(OzGPC_DialogWindow_Model),"DialogWindow.html")]
	public class OzGPC_DialogWindow : OzGPC_Dialog
	{
		private OzDialogType _dialogType;

		protected OzGPC_DialogWindow_Model Model => base.Model as OzGPC_DialogWindow_Model;

        public OzGPC_Button OkBtn;

        public OzDialogType DialogType
		{ 
			get
			 { return _dialogType; }
			set
			{
				// Null disposes the icon instead of hiding it, so the next non-Null type creates a
				// new one.
				if (value == OzDialogType.Null)
				{
					DialogIconDispose();
					_dialogType = value;
					return;
				}
				// The 25px icon is created on the first non-Null type and reused when the type
				// changes.
				if (DialogIcon == null)
				{
					DialogIcon = new OzGPC_Image();
					DialogIcon.CSS.Box.Width = "25px";
					DialogIcon.CSS.Box.Height = "25px";
					DialogIcon.CSSUpdate();
				}
				// A value other than Info, Warning or Error keeps whatever source the icon already
				// had.
				switch (value)
				{
					case OzDialogType.Info:
						DialogIcon.Src = "Information_white_blue.svg";
						break;
					case OzDialogType.Warning:
						DialogIcon.Src = "Warning_yellow.svg";
						break;
					case OzDialogType.Error:
						DialogIcon.Src = "Error_red.svg";
						break;
				}
				DialogIcon.Refresh();
				_dialogType = value;
			}
		}

		protected override List<OzHtmlHead> HeadElements()
		{
			// Builds a new list without the base class's head elements.
			return new List<OzHtmlHead>() {
				new OzHtmlHead_CSS("DialogWindow.css"),
				new OzHtmlHead_Script("Dialog.js")
			};
		}
		public string TitleIconSrc
		{
			get
			{
				if (TitleIcon == null) { return null; }
				return TitleIcon.Src;
			}
			set
			{
				// Does nothing while no title icon exists. A null or empty source hides the icon,
				// and any other source shows it.
				if (TitleIcon == null) { return; }
				TitleIcon.Src = value;
				if (string.IsNullOrEmpty(value))
				{
					TitleIcon.Visibility = OzVisibility.Hidden;
				}
				else
				{
					TitleIcon.Visibility = OzVisibility.Visible;
				}
                TitleIcon.Refresh();
            }
		}

		public OzGPC_List ContentList
		{
			set { Model.ContentList = value; }
			get => Model.ContentList;
			}

        /// <summary>
        /// Represents the image icon shown in the title bar of the window.
        /// </summary>
        public OzGPC_Image TitleIcon
		{
            get => Model.TitleIcon;
            private set => Model.TitleIcon = value;
        }
		/// <summary>
		/// Represents the icon in the bottom of the window.
		/// </summary>
		public OzGPC_Image DialogIcon
		{
			get => Model.DialogIcon;
			private set => Model.DialogIcon = value;
		}

		/// <summary>
		/// Represents the buttons displayed at the bottom of the window.
		/// </summary>
		public OzGPC_List ButtonList
		{
			get => Model.ButtonList;
            set { Model.ButtonList = value; }
        }

        public OzGPC_DialogWindow(string id) : base(id) { init();}
		public OzGPC_DialogWindow() { init(); }
		void init()
		{
			Class = "DialogWindow";
			Close.Class = "CloseLabelWindow";
			// ButtonList must exist before AddButton runs at the end of init, since AddButton adds
			// to it.
			ButtonList = new OzGPC_List() {Orientation = OzListItemType.Horizontal };
            ButtonList.CSS.Text.TextAlign = TextAlign.Right;
            ButtonList.CSSUpdate();
			ButtonList.Class = "DialogWindowButtonList";
			TitleIcon = new OzGPC_Image();
            TitleIcon.CSS.Box.Width = "18px";
            TitleIcon.CSS.Box.Height = "18px";
            TitleIcon.CSS.Box.Margin = "4px 8px 4px 4px";
            TitleIcon.Src = "WindowFrame_top_menu.svg";
            TitleIcon.InvertSVGColor(OzSVGInvertStyle.BlackToWhite);
            TitleIcon.CSSUpdate();
			// The Ok button goes through AddButton, so it gets the same hideDialog click script
			// and styling.
			OkBtn = AddButton(new OzGPC_Button("Ok"));
        }
		/// <summary>
		/// Adds a button to the bottom of the window.
		/// </summary>
		/// <param name="button">Button to add.</param>
		public OzGPC_Button AddButton(OzGPC_Button button)
		{
			ButtonList.Add(button);
			// The id and ExitPrompt are read when the button is added, so a later ExitPrompt
			// change does not reach buttons already added.
			button.JS.Script.OnClick.Function.Custom = " hideDialog(" + this.ID + ", '"+ExitPrompt+"');";
			button.JS.Script.OnClick.Function.IsStopPropagation = false;
			button.JS.Script.OnClick.Function.SendDefault= true;
			button.AddClass("OzBlueControlButton OzControlButton");
            button.CSS.Box.Display= BoxDisplay.Inline;
            button.CSS.Box.Margin = "0px 15px";
			button.CSSUpdate();
			return button;
		}

		void DialogIconDispose()
		{
            // Does nothing when there is no type icon.
            if(DialogIcon == null) { return; }
            DialogIcon.Dispose();
            DialogIcon = null;
        }
		public override void Dispose()
		{
			if (IsDisposed) { return; }
			lock (SYNC)
			{
				if (IsDisposed) { return; }
				// Each child is disposed and its model reference cleared before the base teardown,
				// inside the lock with IsDisposed rechecked.
				if (TitleIcon != null)
				{
					TitleIcon.Dispose();
					TitleIcon = null;
				}
				if (ButtonList != null)
				{
					ButtonList.Dispose();
					ButtonList = null;
				}
				if (ContentList != null)
				{
					ContentList.Dispose();
					ContentList = null;
				}
				DialogIconDispose();
				base.Dispose();
			}
		}
	}
}
