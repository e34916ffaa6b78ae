/*
 * Provides a settings form for a line transport and the serializable configuration it edits. The
 * form is generated from the transport's Config and has no buttons. Any edit calls SetupLink at
 * once, so the link is rebuilt with the new values.
 */
namespace Ozeki
{
	using System.Runtime.Serialization;

	public class OzLineProtocolTransportConfigGUI
	{
		private OzGPC_GForm _gui;

		OzP_LineTransport _lineProtocolTransport;

		public OzLineProtocolTransportConfigGUI( OzP_LineTransport lineProtocolTransport )
		{
			_lineProtocolTransport = lineProtocolTransport;

			OzGForm_Style cssOfGForm = new OzGForm_Style();
			cssOfGForm.GroupBoxWidth = "100%";
			cssOfGForm.ButtonType = OzButtonSet.None;
			OzFormFactory formfactory = new OzFormFactory();

			_gui = formfactory.Create( lineProtocolTransport.Config, cssOfGForm );

			_gui.OnModify += _gui_OnModify;
		}

		/// <summary>
		/// Runs on every modification, so each single field change triggers a fresh SetupLink.
		/// </summary>
		private void _gui_OnModify( object sender, OzAjaxUpdateArgs_WithItem e )
		{
			_lineProtocolTransport.SetupLink();
		}

		public OzGPC GetGPC()
		{
			return _gui;
		}
	}

	[DataContract( Name = "OzConf_P_LineTransport", Namespace = "Ozeki" )]
	public class OzConf_P_LineTransport : OzConf_P
	{
		[DataMember]
		[OzA_Form( "WindowSize", Label = "WindowSize" )]
		public int WindowSize { get; set; }

		[DataMember]
		[OzA_Form( "UseChecksum", Label = "UseChecksum" )]
		public bool UseChecksum { get; set; }

		[DataMember]
		[OzA_Form( "AckReplay", Label = "AckReplay" )]
		public bool AckReplay { get; set; }

		[DataMember]
		[OzA_Form( "AckReplayTimeOut", Label = "AckReplayTimeOut" )]
		public double AckReplayTimeOut { get; set; }

		/// <summary>
		/// Has no DataMember attribute, so the data contract does not serialize this reference.
		/// </summary>
		public OzP_LineTransport LineProtocolTransport { get; set; }

		public OzConf_P_LineTransport() : base()
		{
			init();
		}

		public OzConf_P_LineTransport( string name ) : base( name )
		{
			init();
		}

		/// <summary>
		/// Both constructors share these defaults: a window of one, checksum off, and
		/// acknowledgement replay off with a timeout value of 2000.
		/// </summary>
		private void init()
		{
			WindowSize = 1;
			UseChecksum = false;
			AckReplay = false;
			AckReplayTimeOut = 2000;
		}
	}
}
