/*
 * Builds the help tab control for a serial device. It holds one tab per board, an optional
 * example-messages tab, and a protocol tab when the device is an OzC_DeviceSerial. Subclasses
 * supply content by overriding getBoards and the two example-message hooks, which return empty
 * collections here. Device must be set before Init runs, because Init passes it to each board and
 * tests its type for the protocol tab.
 */
namespace Ozeki
{
	using System.Collections.Generic;

	public class OzGPC_DeviceSerial_Help : OzGPC_TabControl
	{
		/// <summary>
		/// This ID is also the prefix of the "Boards_TabControl_SelectedTab" request key checked in
		/// IndexB, so the two must stay in step.
		/// </summary>
		public static readonly string BoardsTabName = "Boards_TabControl";

		public OzC Device = null;

		public OzGPC_DeviceSerial_Help() : base( TabPosition.Top, TabControlStyle.Topline, OzContentStoreMode.ClientSide )
		{
			CSS.Box.Flex = "1";
			CSS.Box.Height = "100%";
			CSSUpdate();

			ID = BoardsTabName;
		}

		/// <summary>
		/// Tabs are added in this order: boards, then examples, then protocol, and that order is
		/// the order they appear.
		/// </summary>
		public void Init()
		{
			addBoardsToTabControl();

			addExampleMessageToTabControl();

			addProtocolToTabControl();
		}

		void addBoardsToTabControl()
		{
			var list = getBoards();
			foreach( var board in list )
			{
				// Device is copied onto the board before board.Init, because the board's help text
				// reads it. A board whose setup or naming throws gets no tab, and the loop moves
				// on to the next board.
				try
				{
					board.Device = Device;
					board.Init();

					string boardName = OzA_NiceTypeName.Get( board.BoardType );

					AddTab( boardName, new OzGPC_HtmlInclude( board ) );
				}
				catch { }
			}
		}

		void addExampleMessageToTabControl()
		{
			var r = createMessageExamples();
			if( r == null )
			{
				return;
			}

			var tab = AddTab( "Example messages", new OzGPC_HtmlInclude( r ) );
			tab.Header.CSS.Color.Color = OzColor.Red;
			tab.Header.CSSUpdate();
		}

		void addProtocolToTabControl()
		{
			if( Device is OzC_DeviceSerial )
			{
				var deviceSerial = Device as OzC_DeviceSerial;

				AddTab( "Protocol", new OzGPC_HtmlInclude( deviceSerial.GetProtocolDescGPC() ) );
			}
		}

		protected virtual List<OzGPC_DeviceSerial_HelpOfBoard> getBoards()
		{
			return new List<OzGPC_DeviceSerial_HelpOfBoard>();
		}

		/// <summary>
		/// Returns null when both dictionaries are empty, so no example tab is added. Otherwise it
		/// adds a titled table for each direction that has entries.
		/// </summary>
		OzGPC createMessageExamples()
		{
			var exampleToDevice = exampleMessagesToDevice();
			var exampleFromDevice = exampleMessagesFromDevice();

			if( exampleToDevice.Count + exampleFromDevice.Count == 0 )
			{
				return null;
			}

			var list = new OzGPC_List();

			if( exampleToDevice.Count > 0 )
			{
				var title = new OzGPC_SectionTitle( "To the device", "You can send text message to this device to control it's behaviour. The following table lists some examples." );
				list.Add( title );

				list.Add( addExampleMessage( exampleToDevice ) );
			}

			if( exampleFromDevice.Count > 0 )
			{
				var title = new OzGPC_SectionTitle( "From the device", "This device can send you text messages. The following table lists some examples." );
				list.Add( title );

				list.Add( addExampleMessage( exampleFromDevice ) );
			}

			return list;
		}

		OzGPC addExampleMessage( Dictionary<string, string> messageExamples )
		{
			var table = new OzGPC_TableAlternatingColor();

			foreach( var command in messageExamples )
			{
				string commandName = command.Key;
				string commandDescription = command.Value;

				var labelCommand = new OzGPC_Label( commandName );
				labelCommand.Bold = true;

				// Descriptions are inserted as raw HTML, so markup in a dictionary value is
				// rendered as markup rather than shown as text.
				var labelDescription = new OzGPC_HtmlRaw( commandDescription );

				var row = new OzGPC_TableRow();
				row.AddTableData( labelCommand, 1 );
				row.AddTableData( labelDescription, 1 );
				table.AddRow( row );
			}

			return table;
		}

		/// <summary>
		/// Content is rebuilt from the request only on a full page download that carries a
		/// selected-tab parameter for this control. In every case, base.IndexB is still called
		/// afterwards.
		/// </summary>
		public override void IndexB( OzHttpRequestParams r )
		{
			if( r != null )
			{
				if( r.RequestParamList.ContainsKey( "Boards_TabControl_SelectedTab" ) )
				{
					if( r.DownloadMode == OzHttpDownloadMode.PageDownload )
					{
						ChangeContent( r );
					}
				}
			}

			base.IndexB( r );
		}

		protected virtual Dictionary<string, string> exampleMessagesToDevice()
		{
			return new Dictionary<string, string>();
		}

		protected virtual Dictionary<string, string> exampleMessagesFromDevice()
		{
			return new Dictionary<string, string>();
		}
	}
}
