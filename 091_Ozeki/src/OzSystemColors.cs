/*
 * Static lookup of system UI colours: each property takes the OzKnownColor member of the same name
 * and returns whatever OzKnownColors.FromKnownColor builds for it, so the actual colour values are
 * defined there, not here.
 */
namespace Ozeki
{
	public sealed class OzSystemColors
	{
		
		/// <summary>
		/// The private constructor and sealed class together mean no instance or subclass can
		/// exist; callers use only the static properties.
		/// </summary>
		private OzSystemColors()
		{
		}

		
		/// <summary>
		/// Each getter calls FromKnownColor on every read and stores nothing here, so any change in
		/// what that method returns shows up on the next read.
		/// </summary>
		public static OzColor ActiveBorder
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ActiveBorder);
			}
		}

		
		public static OzColor ActiveCaption
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ActiveCaption);
			}
		}

		
		public static OzColor ActiveCaptionText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ActiveCaptionText);
			}
		}

		
		public static OzColor AppWorkspace
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.AppWorkspace);
			}
		}

		
		/// <summary>
		/// Control through ControlLightLight and ControlText map to five distinct OzKnownColor
		/// members; none of these getters reuses another.
		/// </summary>
		public static OzColor Control
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.Control);
			}
		}

		
		public static OzColor ControlDark
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ControlDark);
			}
		}

		
		public static OzColor ControlDarkDark
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ControlDarkDark);
			}
		}

		
		public static OzColor ControlLight
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ControlLight);
			}
		}

		
		public static OzColor ControlLightLight
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ControlLightLight);
			}
		}

		
		public static OzColor ControlText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ControlText);
			}
		}

		
		public static OzColor Desktop
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.Desktop);
			}
		}

		
		public static OzColor GrayText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.GrayText);
			}
		}

		
		public static OzColor Highlight
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.Highlight);
			}
		}

		
		public static OzColor HighlightText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.HighlightText);
			}
		}

		
		public static OzColor HotTrack
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.HotTrack);
			}
		}

		
		public static OzColor InactiveBorder
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.InactiveBorder);
			}
		}

		
		public static OzColor InactiveCaption
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.InactiveCaption);
			}
		}

		
		public static OzColor InactiveCaptionText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.InactiveCaptionText);
			}
		}

		
		public static OzColor Info
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.Info);
			}
		}

		
		public static OzColor InfoText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.InfoText);
			}
		}

		
		public static OzColor Menu
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.Menu);
			}
		}

		
		public static OzColor MenuText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.MenuText);
			}
		}

		
		public static OzColor ScrollBar
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ScrollBar);
			}
		}

		
		public static OzColor Window
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.Window);
			}
		}

		
		public static OzColor WindowFrame
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.WindowFrame);
			}
		}

		
		public static OzColor WindowText
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.WindowText);
			}
		}

		
		/// <summary>
		/// ButtonFace, ButtonHighlight and ButtonShadow pass their own OzKnownColor members instead
		/// of reusing the Control getters, so whether they match those colours is decided by
		/// FromKnownColor.
		/// </summary>
		public static OzColor ButtonFace
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ButtonFace);
			}
		}

		
		public static OzColor ButtonHighlight
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ButtonHighlight);
			}
		}

		
		public static OzColor ButtonShadow
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.ButtonShadow);
			}
		}

		
		/// <summary>
		/// The two gradient caption colours follow the same one-to-one mapping as ActiveCaption and
		/// InactiveCaption and are read independently of them.
		/// </summary>
		public static OzColor GradientActiveCaption
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.GradientActiveCaption);
			}
		}

		
		public static OzColor GradientInactiveCaption
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.GradientInactiveCaption);
			}
		}

		
		/// <summary>
		/// MenuBar and MenuHighlight are separate from Menu and Highlight; a new property written
		/// in this pattern needs a matching OzKnownColor member for FromKnownColor to resolve.
		/// </summary>
		public static OzColor MenuBar
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.MenuBar);
			}
		}

		
		public static OzColor MenuHighlight
		{
			get
			{
				return OzKnownColors.FromKnownColor(OzKnownColor.MenuHighlight);
			}
		}
	}
}
