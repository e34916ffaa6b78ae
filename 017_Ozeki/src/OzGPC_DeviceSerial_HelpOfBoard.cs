/*
 * Renders the help panel for one board type. The first row shows a title, the device description,
 * any board-specific help and a list of required parts, next to an optional wiring diagram. Below
 * that row comes one code panel per embedded source file named by Ino. Subclasses change the
 * content by overriding Parts, Ino, Wiring, GetBoardHelp and Libs. Init builds everything, so
 * Device must be set before Init is called.
 */
namespace Ozeki
{
	using System;
	using System.IO;

	public class OzGPC_DeviceSerial_HelpOfBoard : OzGPC_List
	{
		const string PageName_SensorManager_Home = "?a=Home";

		public OzBoardType BoardType;
		public OzC Device = null;

		public OzGPC_DeviceSerial_HelpOfBoard( OzBoardType boardType ) : base()
		{
			Orientation = OzListItemType.Vertical;

			BoardType = boardType;
		}

		/// <summary>
		/// The diagram is built first so HelpText can tell whether a diagram exists; passing true
		/// means there is no diagram.
		/// </summary>
		public void Init()
		{
			CSS.Box.Width = "100%";
			CSSUpdate();

			OzGPC_List componentListOfFirstLine = new OzGPC_List();

			componentListOfFirstLine.Orientation = OzListItemType.Horizontal;

			componentListOfFirstLine.IsResponsive = true;

			OzGPC diagram = WiringImages();

			// With a diagram present, the description is capped at 400px so it fits beside the
			// image.
			componentListOfFirstLine.Add( HelpText( diagram == null ) );

			componentListOfFirstLine.Add( diagram );

			Add( componentListOfFirstLine );

			var inols = Ino();
			foreach( var ino in inols )
			{
				Add( InoSource( ino ) );
			}
		}

		public OzGPC HelpText( bool flag )
		{
			OzGPC_List componentListOfHelp = new OzGPC_List();

			componentListOfHelp.Add_Title( OzA_NiceTypeName.Get( BoardType ), minWidth: "auto", maxWidth: "auto" );

			if( Device != null )
			{
				// Device.GetType() is the runtime type, so a subclass's own description attribute
				// is the one found.
				var boardDesc = new OzGPC_Label( Get1000( Device.GetType() ) );
				if( !flag )
				{
					boardDesc.CSS.Box.MaxWidth = "400px";
				}
				boardDesc.CSS.Text.TextAlign = TextAlign.Left;
				boardDesc.CSSUpdate();
				componentListOfHelp.Add( boardDesc );

				var boardHelp = GetBoardHelp();
				componentListOfHelp.Add( boardHelp );
			}

			componentListOfHelp.Add_SubTitle( "Required hardware", minWidth: "auto", maxWidth: "auto" );
			GetUL( componentListOfHelp, Parts() );

			return componentListOfHelp;
		}

		/// <summary>
		/// Falls back from Description1000 to Description to Description100. It returns "" when the
		/// type or the attribute is missing, but it can return null if all three texts are null.
		/// </summary>
		public static string Get1000( Type type )
		{
			if( type == null )
			{
				return "";
			}

			var attribute = OzReflection.GetCustomAttribute<OzA_Description>( type );
			if( attribute == null )
			{
				return "";
			}

			return attribute.Description1000 ?? attribute.Description ?? attribute.Description100;
		}

		public void GetUL( OzGPC_List componentList, string[] requeridStrList )
		{
			OzGPC_UL ul = new OzGPC_UL( OzGPC_UL.Mode.Circle );
			foreach( var req in requeridStrList )
			{
				ul.AddItem( new OzGPC_LI( req ) );
			}
			componentList.Add( ul );
		}

		public virtual string[] Libs()
		{
			return new string[] { "OzIDManager.h", "OzNfcController.h" };
		}

		public virtual string[] Parts()
		{
			return new string[] { "NFC Controller" };
		}

		public virtual OzGPC GetBoardHelp()
		{
			return null;
		}

		/// <summary>
		/// The default Ino entry is "", which yields null here, and a resource that cannot be found
		/// also yields null. The reader's using block disposes the stream once the text has been
		/// read.
		/// </summary>
		OzGPC InoSource( string fileName )
		{
			if( string.IsNullOrEmpty( fileName ) )
			{
				return null;
			}

			Stream stream = null;
			if( OzEmbeddedResourceManager.Instance.TryGetResourceFromAssembly_ByName_AsStream( fileName, out stream ) == false )
			{
				return null;
			}

			using( StreamReader reader = new StreamReader( stream ) )
			{
				OzGPC_List widget = new OzGPC_List();
				widget.Orientation = OzListItemType.Vertical;
				widget.CSS.Box.Height = "100%";
				widget.CSS.Box.Width = "100%";
				widget.CSSUpdate();

				widget.Add_SubTitle( "Source code to install on controller", minWidth: "auto", maxWidth: "auto" );
				addEEpromFormatterToList( widget );

				var source = reader.ReadToEnd();
				var codeEditor = sourceToCodeEditor( fileName, source );
				widget.Add( codeEditor );
				return widget;
			}
		}

		/// <summary>
		/// The format link is left out for the Format board itself and for RaspberryPI;
		/// RaspberryPIHat still gets it.
		/// </summary>
		void addEEpromFormatterToList( OzGPC_List list )
		{
			if( BoardType == OzBoardType.Format || BoardType == OzBoardType.RaspberryPI )
			{
				return;
			}
			list.Add_Link( "/Help/?a=About&About_NavigationPanel_SelectedPanel=3&C_Treeviewer_SelectedNode=EEPROM&Boards_TabControl_SelectedTab=Format", "Before you upload this code to your Arduino, please format the EEPROM..." );
		}

		/// <summary>
		/// Any file name ending in ".py" is shown as Python; every other name, such as a ".ino"
		/// file, is shown as C++.
		/// </summary>
		OzGPC_CodeEditor sourceToCodeEditor( string fileName, string source )
		{
			SolvaVexSyntax syntax = SolvaVexSyntax.CPP;

			if( fileName.EndsWith( ".py" ) )
			{
				syntax = SolvaVexSyntax.PYTHON;
			}

			var gpc = new OzGPC_CodeEditor( syntax, source, false, true );
			gpc.Enabled = false;
			gpc.CSS.Box.Width = "100%";
			gpc.CSS.Box.Height = "auto";
			gpc.CSSUpdate();
			return gpc;
		}

		public virtual string[] Ino()
		{
			return new string[] { "" };
		}

		/// <summary>
		/// Returns null when Wiring gives no entries or its first entry is empty. With two or more
		/// entries it builds a 400-wide selector with 60px thumbnails. With exactly one entry it
		/// shows a single image between 235px and 400px wide.
		/// </summary>
		public OzGPC WiringImages()
		{
			var wirings = Wiring();
			if( wirings == null || wirings.Length == 0 || wirings[0] == string.Empty )
			{
				return null;
			}

			OzGPC_List componentListOfDiagram = new OzGPC_List();

			if( wirings.Length > 1 )
			{
				var imageSelector = new OzGPC_ImageSelector( 400 );
				foreach( var wiring in wirings )
				{
					imageSelector.AddThumbnail( new OzGPC_Image( wiring, "diagram" ), thumbnailHeight: "60px" );
				}
				componentListOfDiagram.Add( imageSelector );
			}
			else
			{
				var diagram = new OzGPC_Image( wirings[ 0 ], "diagram" );
				diagram.CSS.Box.MaxWidth = "400px";
				diagram.CSS.Box.MinWidth = "235px";
				diagram.CSS.Box.Width = "100%";
				diagram.CSSUpdate();
				componentListOfDiagram.Add( diagram );
			}

			return componentListOfDiagram;
		}

		public virtual string[] Wiring()
		{
			return new string[ 0 ];
		}
	}
}
