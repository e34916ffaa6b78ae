/*
 * Maps readable names to icon image file names for one icon resource set, and describes that set
 * through four overrides of OzIconResource members. All the constants are public const strings
 * holding a bare file name with its extension: mostly .svg, with some .png, .gif and .jpg. Callers
 * read them through the type name, with no instance, while the overrides at the end need an
 * instance. The class keeps no state, so no call order matters. Because the values are const, the
 * compiler copies them into every assembly that uses them, so a changed value only takes effect
 * there after those assemblies are rebuilt.
 */
namespace Ozeki
{
	/// <summary>
	/// Don't use dot in the file names! It's only allowed once!
	/// OK:
	/// /PathTo/file_name.extension
	/// Not OK:
	/// /PathTo/file.name.extension
	/// </summary>
	public class OzIcon : OzIconResource
	{
		/// <summary>
		/// These five are the only .gif folder pictures here and share the classic_folder_ prefix.
		/// They are separate files from the .svg folder icons further down, such as Inbox
		/// (Inbox_top_menu.svg) and FoldersInbox (FoldersInbox.svg).
		/// </summary>
		public const string Folder_Classic_Inbox = "classic_folder_inbox.gif";
		public const string Folder_Classic_Outbox = "classic_folder_outbox.gif";
		public const string Folder_Classic_Sent = "classic_folder_sent.gif";
		public const string Folder_Classic_NotSent = "classic_folder_notsent.gif";
		public const string Folder_Classic_Deleted = "classic_folder_deleted.gif";

		/// <summary>
		/// The two logo variants differ only in the 3D or 2D part of the file name. Both are .svg.
		/// </summary>
		public const string Ozeki3D = "Ozeki3D.svg";
		public const string Ozeki2D = "Ozeki2D.svg";

		/// <summary>
		/// Each _black constant points at the mini file of a family whose full-size icon appears
		/// later. For example, Email_black gives OzEmailClientMini.svg, and Email gives
		/// OzEmailClient.svg. SMS_black gives OzSMSMessageMini.svg, and SMS gives OzSMSMessage.svg.
		/// </summary>
		public const string Application_black = "OzDatabaseConnection_Mini.svg";
		public const string Email_black = "OzEmailClientMini.svg";
		public const string Notification_black = "Notif_TypeIcon_mini.svg";
		public const string Social_black = "OzC_Social_icon_mini.svg";
		public const string SmartMeter_black = "SmartMeter_mini.svg";
		public const string SMS_black = "OzSMSMessageMini.svg";

		/// <summary>
		/// Most values from here on end in _top_menu. That suffix is the only thing separating them
		/// from same-named pictures with other suffixes. For example, User holds User_top_menu.svg
		/// and UserSmall holds User_TypeIcon.svg.
		/// </summary>
		public const string Home = "Home.svg";
		public const string Folder = "Folder_top_menu.svg";
		public const string ChangePassw = "passw_change_top_menu.svg";
		public const string SystemReset = "system_reset_top_menu.svg";
		public const string ShutDown = "ShutDown_top_menu.svg";
		public const string Exit = "exit_icon.svg";
		/// <summary>
		/// ExitPNG is more than a raster copy of Exit. Its base name (exit_top_menu) also differs
		/// from Exit's exit_icon, so the two name unrelated files.
		/// </summary>
		public const string ExitPNG = "exit_top_menu.png";
		public const string Stop = "Stop.svg";
		public const string AddressBook = "AddressBook_top_menu.svg";
		/// <summary>
		/// These two are the mini forms. The larger copy and merge icons are AddrBook_Copy
		/// (OzAddressBook_Copy.svg) and AddrBook_Merge (OzAddressBook_Merge.svg). Merge_mini_old is
		/// a separate .png that spells the file with an extra underscore.
		/// </summary>
		public const string AddressBook_copy = "OzAddressBook_CopyMini.svg";
		public const string AddressBook_merge = "OzAddressBook_MergeMini.svg";
		public const string Landscape = "Landscape_top_menu.svg";
		public const string Landscape_Circled = "Landscape_circled.svg";
		public const string BarChart = "BarChart_top_menu.svg";
		public const string Connect = "PowerCord_top_menu.svg";
		public const string Disconnect = "CrosslinedPowerCord_top_menu.svg";
		public const string Desktop = "Desktop_top_menu.svg";
		public const string Envelope = "Envelope_top_menu.svg";
		public const string Floppy = "Floppy_top_menu.svg";
		/// <summary>
		/// Floppy2 uses the _TypeIcon suffix, while Floppy is the _top_menu picture of the same
		/// subject.
		/// </summary>
		public const string Floppy2 = "Floppy_TypeIcon.svg";
		public const string QuickStart = "QuickStart_top_menu.png";
		public const string Registry = "Registry_top_menu.svg";
		public const string SmartPhone = "RunJobs_top_menu.svg";
		public const string Welcome = "WelcomePage_top_menu.png";
		public const string Wrench = "Wrench_top_menu.svg";
		public const string Databases = "databases_top_menu.svg";
		/// <summary>
		/// Cog and the lower-case cog in the Nord region are two distinct members, because C#
		/// identifiers are case-sensitive. Their files differ too: OzGPC_SmartWelcome_Cog.svg
		/// against cog.svg. CogSmall is a third file, Cog_TypeIcon.svg.
		/// </summary>
		public const string Cog = "OzGPC_SmartWelcome_Cog.svg";
		public const string Authentication = "Authentication_top_menu.svg";
		public const string User = "User_top_menu.svg";
		public const string TwoUsers = "TwoUsers_top_menu.svg";
		public const string ThreeUsers = "ThreeUsers_top_menu.svg";
		public const string SSLCertificates = "SSL_certificates_top_menu.png";
		public const string RouteEngine = "Page_Engine_top_menu.svg";
		public const string TaskManager = "task_manager_top_menu.png";
		public const string Serial_ports = "serial_ports_top_menu.svg";
		public const string Ports = "ports_top_menu.svg";
		public const string PC = "PC_top_menu.svg";
		public const string PushNotification = "PushNotif_top_menu.svg";
		/// <summary>
		/// Info holds a bare Info.svg with no suffix. Information_white_blue further down is a
		/// separate file.
		/// </summary>
		public const string Info = "Info.svg";
		public const string LogFiles = "Log_top_menu.svg";
		public const string Flag = "sysevents_top_menu.svg";
		/// <summary>
		/// BiColor_Flag takes a _toolbar file, while Flag is a _top_menu file. The two names differ
		/// in both stem and suffix.
		/// </summary>
		public const string BiColor_Flag = "ChangeState_toolbar.svg";
		public const string RemoteAccess = "RemoteAccess_top_menu.svg";
		public const string OnlineDocumentation = "onlineDocumentation_top_menu.png";
		public const string Error = "error_top_menu.svg";
		public const string ProductActivation = "ProductActivation_top_menu.svg";
		public const string MessageTags = "MessageTags_top_menu.svg";
		public const string www = "www_icon.svg";
		/// <summary>
		/// These three status pictures carry their colour in the file name. Each value repeats its
		/// identifier exactly, with .svg added.
		/// </summary>
		public const string Information_white_blue = "Information_white_blue.svg";
		public const string Warning_yellow = "Warning_yellow.svg";
		public const string Error_red = "Error_red.svg";
		public const string CPU = "CPU_top_menu.svg";
		public const string RAM = "RAM_top_menu.svg";
		public const string CD = "CD_top_menu.svg";
		public const string LCDMonitor = "LCDMonitor_top_menu.svg";
		public const string environment_details = "environment_top_menu.svg";
		public const string used_ports = "UsedPorts_top_menu.svg";
		public const string Wool = "Wool_top_menu.svg";
		public const string MagnifyingGlass = "Search_top_menu.svg";
		/// <summary>
		/// The file name keeps the hyphen in Wi-Fi. The identifier cannot, because '-' is not
		/// allowed in a C# name.
		/// </summary>
		public const string Wifi = "Wi-Fi_top_menu.png";
		public const string IOIOI = "IOIOI_top_menu.svg";
		public const string Lock_www = "Lock_www_toolbar.svg";
		public const string Signature_toolbar = "Signature_toolbar.svg";
		public const string Signature_top_menu = "Signature_top_menu.svg";
		public const string Axe = "Axe_toolbar.svg";
		public const string SmartDevices = "SmartDevices_toolbar.svg";
		public const string Smartphone_with_Bubble = "SMS_GatewayApps_toolbar.svg";
		public const string iPhone = "iPhone_toolbar.svg";
		public const string WindowFrame = "WindowFrame_top_menu.svg";
		/// <summary>
		/// VR_mini is the plain VR.svg. The VR constant in the GPIO region holds VR_TypeIcon.svg.
		/// </summary>
		public const string VR_mini = "VR.svg";
		public const string Connection = "services_icon.svg";
		public const string Female_teacher = "female_teacher_with_board.svg";
		public const string Male_teacher = "male_teacher_with_board.svg";
		public const string Encryption = "Encryption_top_menu.svg";
		public const string Pause_Icon = "Pause_Icon.svg";
		public const string Play_Icon = "Play_Icon.svg";
		/// <summary>
		/// The two route constants are mirror pictures. Only the direction words in their file
		/// names differ.
		/// </summary>
		public const string Route_LeftToRight = "RouteLeftToRight_top_menu.svg";
		public const string Route_RighToLeft = "RouteRightToLeft_top_menu.svg";
		public const string SoccerBall = "SoccerBall_top_menu.svg";
		public const string MobilePhone = "mobile.svg";
		/// <summary>
		/// Three reply-envelope files exist under different suffixes. Envelope_Reply holds
		/// ReplyEnvelope_toolbar.svg, ReplyMessage holds ReplyEnvelope_top_menu.svg, and
		/// ReplyEnvelope holds ReplyEnvelope_TypeIcon.svg.
		/// </summary>
		public const string Envelope_Reply = "ReplyEnvelope_toolbar.svg";
		public const string Envelope_Forward = "ForwardEnvelope_toolbar.svg";
		public const string Printer = "Printer_top_menu.svg";
		public const string RecycleBin = "RecycleBin_top_menu.svg";
		public const string HttpServer = "HTTPserver_TypeIcon.svg";
		public const string HttpClient = "HttpClient_TypeIcon.svg";
		/// <summary>
		/// The bubble set shares the Bubble_top_menu.svg ending. Only the leading tag differs: ASP,
		/// EXE, PDF, SMS or WCF.
		/// </summary>
		public const string ASPBubble = "ASPBubble_top_menu.svg";
		public const string EXEBubble = "EXEBubble_top_menu.svg";
		public const string PDFBubble = "PDFBubble_top_menu.svg";
		public const string SMSBubble = "SMSBubble_top_menu.svg";
		public const string WCFBubble = "WCFBubble_top_menu.svg";
		public const string RSS = "RSS_top_menu.svg";
		public const string Outlook = "Outlook_top_menu.svg";
		/// <summary>
		/// The message-folder pictures in this run use Envelope or box stems with _top_menu. They
		/// are separate files from both the .gif classic folders and FoldersInbox and
		/// FoldersOutbox.
		/// </summary>
		public const string Inbox = "Inbox_top_menu.svg";
		public const string Outbox = "Outbox_top_menu.svg";
		public const string SentMessages = "SentEnvelope_top_menu.svg";
		public const string NotSentMessages = "NotSentEnvelope_top_menu.svg";
		public const string ReplyMessage = "ReplyEnvelope_top_menu.svg";
		public const string ScheduledMessages = "ScheduledEnvelope_top_menu.svg";
		public const string UnprocessedMessages = "UnprocessedEnvelope_top_menu.svg";
		public const string DeletedMessages = "DeletedEnvelope_top_menu.svg";
		public const string EmailEnvelope = "img_email.svg";
		public const string Email_Symbol = "email@_top_menu.svg";
		public const string Modem = "GPRS_Modem_top_menu.svg";
		public const string MultimediaDevice = "MultimediaDevice_top_menu.svg";
		public const string RadioTower = "RadioTower_top_menu.svg";
		public const string SimpleNetworkPager = "SimpleNetworkPager_top_menu.svg";
		public const string TickCheckbox = "TickCheckbox_top_menu.svg";
		public const string XML = "XML_top_menu.svg";
		/// <summary>
		/// Coins and DollarCoin name different files: a mixed-currency coin and a _top_menu dollar
		/// picture.
		/// </summary>
		public const string Coins = "Dollar_EUR_coin.svg";
		public const string DollarCoin = "Dollar_top_menu.svg";
		public const string EUR_House = "EUR_House_top_menu.svg";
		public const string Exchange = "CurrencyExchange.svg";
		/// <summary>
		/// Despite its name, Invoice_mini holds the _top_menu file, while Invoice holds the
		/// _toolbar file.
		/// </summary>
		public const string Invoice = "Invoice_toolbar.svg";
		public const string Invoice_mini = "Invoice_top_menu.svg";
		public const string Invoices = "Invoices_top_menu.svg";
		public const string ProductLabel = "ProductLabel_top_menu.svg";
		public const string Percentage_Symbol = "VatRate_top_menu.svg";
		public const string Flashlight = "Flashlight.svg";
		public const string Casette = "Cassette_top_menu.svg";
		/// <summary>
		/// The camera pictures in this run are _top_menu files. The matching smaller files are
		/// CameraSmall (Camera_TypeIcon.svg) and Camera_SplitviewSmall
		/// (SplitviewCamera_TypeIcon.svg).
		/// </summary>
		public const string Camera = "Camera_top_menu.svg";
		public const string Camera_List = "CameraList_top_menu.svg";
		public const string Camera_Splitview = "SplitviewCamera_top_menu.svg";
		public const string Cleanup = "Cleanup_top_menu.svg";
		public const string Motion = "Motion_top_menu.svg";
		/// <summary>
		/// Motion_unfilled keeps the Motion stem and inserts _unfilled before the suffix.
		/// </summary>
		public const string Motion_unfilled = "Motion_unfilled_top_menu.svg";
		public const string NewCamera = "NewCamera_top_menu.svg";
		public const string RecordingJobs = "RecordingJobs_top_menu.svg";
		/// <summary>
		/// ChatStation is .png, while the other chat pictures in this run are .svg. ChatWindowPNG
		/// further down is a .png twin of ChatWindow with the same base name.
		/// </summary>
		public const string ChatWindow = "ChatWindow_top_menu.svg";
		public const string ChatStation = "ChatStation_top_menu.png";
		public const string ChatBubble = "MessageBubble_top_menu.svg";
		public const string ChatBubble_with_no_dots = "MessageBubble_no_dots_top_menu.svg";
		public const string ChatBubbles = "MessageSettings_top_menu.svg";
		public const string Chat_LCD_Monitor = "ChatLCD_top_menu.svg";
		public const string Chat_User = "ChatUser_top_menu.svg";
		/// <summary>
		/// Both add-friend constants share the AddFriend stem. _icon marks the small-plus file and
		/// _top_menu the big-plus file. The plain AddFriend constant holds yet another file,
		/// OzAddFriend.svg.
		/// </summary>
		public const string AddFriend_SmallPlus = "AddFriend_icon.svg";
		public const string AddFriend_BigPlus = "AddFriend_top_menu.svg";
		public const string SearchFriend = "SearchFriend_icon.svg";
		/// <summary>
		/// Enabled and disabled states are two separate files. They differ only by the state word
		/// before _top_menu.
		/// </summary>
		public const string TakeOver_Enabled = "TakeOver_enabled_top_menu.svg";
		public const string TakeOver_Disabled = "TakeOver_disabled_top_menu.svg";
		public const string SchedulerCalendar = "SchedulerCalendar.svg";
		public const string Sun_with_Glasses = "Sun_with_Glasses_top_menu.svg";
		public const string SMSWallCleanUp = "CleanupWithoutClock_top_menu.svg";
		/// <summary>
		/// The identifier uses an underscore where the file name has a hyphen, since '-' cannot
		/// appear in a C# name.
		/// </summary>
		public const string drink_cocktail = "drink-cocktail.svg";
		public const string smiley = "smiley.svg";
		public const string MultimediaMessage_mini = "OzSMSMessage_MultimediaMessageMini.svg";
		public const string NG_mini = "NG_Mini.svg";
		public const string Robot = "Robot.svg";
		public const string Buzzer_mini = "Buzzer_mini.svg";
		public const string GamePad = "MoveFinger_top_menu.svg";
		public const string Napoleon = "napoleon.svg";
		public const string Napoleon_Red = "napoleon_redchest.svg";
		/// <summary>
		/// The leading underscore is needed because a C# identifier cannot start with a digit. The
		/// 3D printer file names can, so only the identifiers carry the prefix.
		/// </summary>
		public const string _3DPrinterJobs = "3DPrinterJobs_top_menu.svg";
		public const string _3DPrinterCube = "3DPrinterCube.svg";
		public const string _3DPrinterDisc = "3DPrinterDisc.svg";
		/// <summary>
		/// These _mini constants hold the bare EV3 file names. The _TypeIcon files for the same
		/// parts come later under identifiers without _mini. The colour sensor is spelled Color in
		/// the identifier but Colour in the file name, so the value, not the name, gives the file's
		/// spelling.
		/// </summary>
		public const string EV3_Battery_mini = "EV3_Battery.svg";
		public const string EV3_Beacon_mini = "EV3_Beacon.svg";
		public const string EV3_Brick_mini = "EV3_Brick.svg";
		public const string EV3_ColorSensor_mini = "EV3_ColourSensor.svg";
		public const string EV3_Connection_mini = "EV3_Connection.svg";
		public const string EV3_GyroSensor_mini = "EV3_GyroSensor.svg";
		public const string EV3_Infrared_mini = "EV3_Infrared.svg";
		public const string EV3_LED_mini = "EV3_LED.svg";
		public const string EV3_Servo_mini = "EV3_Servo.svg";
		public const string EV3_Speaker_mini = "EV3_Speaker.svg";
		public const string EV3_TouchSensor_mini = "EV3_TouchSensor.svg";
		public const string EV3_Ultrasonic_mini = "EV3_Ultrasonic.svg";

		/// <summary>
		/// The file-manager actions share the file_..._icon.svg pattern. FileManager itself breaks
		/// that pattern with FileManager.svg.
		/// </summary>
		public const string FileCopy = "file_copy_icon.svg";
		public const string FileCut = "file_cut_icon.svg";
		public const string FileDownload = "file_download_icon.svg";
		public const string FileIcon = "file_icon.svg";
		public const string FileManager = "FileManager.svg";
		public const string FileRename = "file_rename_icon.svg";
		public const string FilePaste = "file_paste_icon.svg";
		public const string FileUpload = "file_upload_icon.svg";
		public const string FolderIconClosed = "folder_icon_closed.svg";
		public const string FolderIconOpen = "folder_icon_open.svg";
		public const string HardDriveIcon = "hard_drive_icon.svg";
		public const string MobileDeviceIcon = "mobile_device_icon.svg";
		public const string MyComputerIcon = "mycomputer_icon.svg";
		public const string TabletDeviceIcon = "tablet_device_icon.svg";
		public const string TrashIcon = "trash_icon.svg";
		public const string UnknownDeviceIcon = "unknown_device_icon.svg";

		public const string Results_Toolbar = "Results_Toolbar_Icon.svg";

		/// <summary>
		/// The three selection commands sit under FileManager names, but their files use the Oz
		/// prefix and no FileManager text.
		/// </summary>
		public const string FileManagerSelectAll = "OzSelectAll.svg";
		public const string FileManagerSelectNone = "OzSelectNone.svg";
		public const string FileManagerSelectInvert = "OzInvertSelection.svg";

		/// <summary>
		/// Each task-button file is OzTaskButton plus the action word. Adding a button of this kind
		/// keeps that shape.
		/// </summary>
		public const string TaskButton_Close = "OzTaskButtonClose.svg";
		public const string TaskButton_Maximize = "OzTaskButtonMaximize.svg";
		public const string TaskButton_Minimize = "OzTaskButtonMinimize.svg";
		public const string TaskButton_Pin = "OzTaskButtonPin.svg";

		/// <summary>
		/// The desktop files use hyphens and an oz- prefix. Their identifiers swap the hyphens for
		/// words joined by underscores.
		/// </summary>
		public const string Desktop_Shortcut_Open = "oz-shortcut-open.svg";
		public const string Desktop_Shortcut_Move = "oz-shortcut-move.svg";
		public const string Desktop_Rubbish_Bin = "oz-rubbish-bin.svg";

		public const string SNMPAgent = "SNMPagent_top_menu.svg";

		public const string Barcode = "oz-barcode-icon.svg";

		/// <summary>
		/// This run uses short lower-case file names with underscores, unlike the _top_menu or
		/// _TypeIcon files around it.
		/// </summary>
		public const string Configure = "configure.svg";
		public const string Events = "events.svg";
		public const string Empty = "empty.svg";
		public const string StepForward = "step_forward.svg";
		/// <summary>
		/// StepForward2 points at step_forward_2.svg. The digit is kept apart by an underscore in
		/// the file name but not in the identifier.
		/// </summary>
		public const string StepForward2 = "step_forward_2.svg";
		public const string StepBack = "step_back.svg";
		public const string VideoUrl = "video_url.svg";
		public const string VideoFile = "video_file.svg";
		public const string Clipboard = "copy_paste_clipboard.svg";
		public const string Export = "export.svg";
		public const string Import = "import.svg";
		/// <summary>
		/// The two cloud-chat constants differ only by colour. The file name spells grey while the
		/// identifier spells Gray.
		/// </summary>
		public const string Cloud_Chat_Gray = "cloud_chat_grey.svg";
		public const string Cloud_Chat_Orange = "cloud_chat_orange.svg";
		public const string Users3 = "users3.svg";
		public const string Users3Plus = "users3plus.svg";

		/// <summary>
		/// The three logo sizes map to three suffixes: _top_menu for Large, _TypeIcon for Small and
		/// Notif_..._mini for mini.
		/// </summary>
		public const string Ozeki_Large = "OzekiLogo_top_menu.svg";
		public const string Ozeki_Small = "OzekiLogo_TypeIcon.svg";
		public const string Ozeki_mini = "Notif_Ozeki_mini.svg";

		public const string Android = "android.svg";
		/// <summary>
		/// The Android camera picture comes in a full form and a _mini form with the same stem.
		/// </summary>
		public const string AndroidCamera = "OzAndroidCamera.svg";
		public const string AndroidCamera_mini = "OzAndroidCamera_mini.svg";

		public const string Apple_mini = "Notif_Apple_mini.svg";

		/// <summary>
		/// This value is a .jpg. It is not a raster twin of the later Facebook constant: that one
		/// holds facebook.svg, a different base name.
		/// </summary>
		public const string Facebook_mini = "facebook-logo.jpg";

		/// <summary>
		/// Gmail has a full file, a mini file and a coloured mini file, each named by appending to
		/// OzEmailClient_Gmail.
		/// </summary>
		public const string Gmail = "OzEmailClient_Gmail.svg";
		public const string Gmail_mini = "OzEmailClient_GmailMini.svg";
		public const string Gmail_mini_colored = "OzEmailClient_GmailMini_colored.svg";

		/// <summary>
		/// The Google mini picture has a plain and a _colored file. Notification_Google further
		/// down holds the full Notif_Google.svg.
		/// </summary>
		public const string Google_mini = "Notif_Google_mini.svg";
		public const string Google_mini_colored = "Notif_Google_mini_colored.svg";

		public const string Windows_mini = "Windows_mini.svg";

		/// <summary>
		/// These _2ndLayer constants hold ..._Icon.png files. They are separate from Green_tick and
		/// its siblings further down, which use hyphenated names such as green-tick.png.
		/// </summary>
		public const string Green_tick_2ndLayer = "greenTick_Icon.png";
		public const string Gray_tick_2ndLayer = "greyTick_Icon.png";
		public const string Red_X_2ndLayer = "redX_Icon.png";
		public const string Gray_X_2ndLayer = "greyX_Icon.png";

		public const string DesktopCreateIcon = "OzCreateDesktopIcon.svg";

		/// <summary>
		/// Both _white constants point at _top_right files. The colour appears only in the
		/// identifier, not in the value.
		/// </summary>
		public const string FullScreen_white = "FullScreen_top_right.svg";
		public const string toTaskBar_white = "toTaskBar_top_right.svg";

		/// <summary>
		/// UploadImageDragNDrop is .png while UploadImage is .svg. Their base names differ too, so
		/// they are not one picture in two formats.
		/// </summary>
		public const string UploadImageDragNDrop = "add_image_drag_n_drop.png";
		public const string UploadImage = "add_image.svg";
		public const string UploadArrow = "file-upload-clickordrag-iconsmall.svg";

		/// <summary>
		/// The loading circle exists as .gif and .svg under the same base name, plus a separate
		/// orange .svg.
		/// </summary>
		public const string LoadingCircle_GIF = "loading.gif";
		public const string LoadingCircle_SVG = "loading.svg";
		public const string LoadingCircle_orange = "loading_orange.svg";

		/// <summary>
		/// Environment and UsedPorts hold OzGPC_ files. They differ from environment_details
		/// (environment_top_menu.svg) and used_ports (UsedPorts_top_menu.svg), which are separate
		/// _top_menu pictures.
		/// </summary>
		public const string Environment = "OzGPC_Environment_Details_Icon.svg";
		public const string UsedPorts = "OzGPC_UsedPorts_Icon.svg";

		public const string Threads = "Threads_TypeIcon.svg";
		public const string Clock = "Clock_TypeIcon.svg";
		public const string Cloud = "Cloud_TypeIcon.svg";
		/// <summary>
		/// Cloud_cc appends _cc to the Cloud file's base name and keeps the same suffix and
		/// extension.
		/// </summary>
		public const string Cloud_cc = "Cloud_TypeIcon_cc.svg";
		public const string Remote_Appstore = "Remote_Appstore_TypeIcon.svg";
		public const string Extension = "Extension_TypeIcon.svg";
		/// <summary>
		/// The Message_*.gif run is one of three picture sets for message types. For a business
		/// card, Business_Card holds Message_BusinessCard.gif, BusinessCard_mini holds
		/// OzSMSMessage_BusinessCardMini.png and BusinessCard holds OzSMSMessage_BusinessCard.svg.
		/// </summary>
		public const string Binary = "Message_Binary.gif";
		public const string Business_Card = "Message_BusinessCard.gif";
		public const string Calendar = "Message_Calendar.gif";
		public const string Indication = "Message_Indication.gif";
		public const string MMS = "Message_MMS.gif";
		public const string Configuration = "Message_Configuration.gif";
		public const string Sound = "Message_Sound.gif";
		public const string Text = "Message_Text.gif";
		public const string Webpage_Bookmark = "Message_WebpageBookmark.gif";
		public const string Webpage_Link = "Message_WebpageLink.gif";

		#region "Icons for OzAddressBook"
		/// <summary>
		/// In this region, a constant ending in _old holds a .png while its counterpart without
		/// _old holds a .svg. For example, Excel_mini gives OzAddressBook_ExcelMini.svg and
		/// Excel_mini_old gives OzAddressBook_ExcelMini.png, the same base name in two formats.
		/// </summary>
		public const string Copy_mini_old = "AddressBookCopy_16x16.png";
		public const string CSV_mini = "OzAddressBook_CSVMini.svg";
		public const string Excel_mini = "OzAddressBook_ExcelMini.svg";
		public const string Excel_mini_old = "OzAddressBook_ExcelMini.png";
		public const string JSON_mini = "OzAddressBook_JSONMini.svg";
		public const string LDAP_mini = "OzAddressBook_LDAPMini.svg";
		public const string LDAP_mini_old = "OzAddressBook_LDAPMini.png";
		public const string Merge_mini_old = "OzAddressBook_Merge_Mini.png";
		/// <summary>
		/// RadiusAuthentication_Mini is a .png without the _old marker. Its larger form,
		/// AddrBook_RadiusAuthentication, holds RadiusAuthentication.svg.
		/// </summary>
		public const string RadiusAuthentication_Mini = "RadiusAuthentication_mini.png";
		public const string Standard_mini_old = "OzAddressBook_StandardMini.png";
		public const string TXT_mini = "OzAddressBook_TXTMini.svg";
		public const string XLSX_mini = "OzAddressBook_XLSXMini.svg";
		public const string XML_mini = "OzAddressBook_XMLMini.svg";
		#endregion

		#region "Nord icons"
		/// <summary>
		/// In this region, each identifier is the file name in lower case with hyphens turned into
		/// underscores. For example, bubble_chat maps to bubble-chat.svg, because '-' cannot appear
		/// in a C# identifier.
		/// </summary>
		public const string backpack = "backpack.svg";
		public const string bomb = "bomb.svg";
		public const string book = "book.svg";
		public const string briefcase = "briefcase.svg";
		public const string bubble_chat = "bubble-chat.svg";
		public const string bubble_heart = "bubble-heart.svg";
		public const string camera_photo = "camera-photo.svg";
		public const string camera_polaroid = "camera-polaroid.svg";
		public const string camera_video = "camera-video.svg";
		public const string cassette_player = "cassette-player.svg";
		public const string charlie_chaplin = "charlie-chaplin.svg";
		public const string chef_hat = "chef-hat.svg";
		/// <summary>
		/// The lower-case clock (clock.svg) and the Clock constant (Clock_TypeIcon.svg) are two
		/// members naming two files. C# tells them apart by case.
		/// </summary>
		public const string clock = "clock.svg";
		public const string coffee_machine = "coffee-machine.svg";
		public const string cog = "cog.svg";
		public const string computer_imac = "computer-imac.svg";
		public const string computer_network = "computer-network.svg";
		public const string computer_pc = "computer-pc.svg";
		public const string computer_screen_1 = "computer-screen-1.svg";
		public const string computer_screen_2 = "computer-screen-2.svg";
		public const string contact_book = "contact-book.svg";
		public const string content_download = "content-download.svg";
		public const string cooking_pot = "cooking-pot.svg";
		public const string crop = "crop.svg";
		public const string crown = "crown.svg";
		public const string designer_cup = "designer-cup.svg";
		public const string diving_gear = "diving-gear.svg";
		public const string drink_coffee = "drink-coffee.svg";
		/// <summary>
		/// e_mail and envelope are two separate files, e-mail.svg and envelope.svg. The Envelope
		/// constant with a capital E holds a third, Envelope_top_menu.svg.
		/// </summary>
		public const string e_mail = "e-mail.svg";
		public const string envelope = "envelope.svg";
		public const string eyedropper = "eyedropper.svg";
		public const string fork_knife = "fork-knife.svg";
		public const string forklift = "forklift.svg";
		public const string fountain_pen_head_1 = "fountain-pen-head-1.svg";
		public const string fountain_pen_head_2 = "fountain-pen-head-2.svg";
		public const string gauge = "gauge.svg";
		public const string globe = "globe.svg";
		public const string grid = "grid.svg";
		public const string griller = "griller.svg";
		public const string handbag = "handbag.svg";
		public const string headphone = "headphone.svg";
		public const string heart = "heart.svg";
		/// <summary>
		/// heart_red keeps an underscore inside its file name (heart_red.svg). It does not follow
		/// the hyphen form used by most of this region.
		/// </summary>
		public const string heart_red = "heart_red.svg";
		/// <summary>
		/// This value and Home's value (Home.svg) differ only in letter case. Whether they name one
		/// file or two depends on how the consumer compares names.
		/// </summary>
		public const string home = "home.svg";
		public const string hotdog = "hotdog.svg";
		public const string icecream = "icecream.svg";
		public const string image = "image.svg";
		/// <summary>
		/// iphone holds iphone.svg. The iPhone constant holds iPhone_toolbar.svg and
		/// IPhone_TypeIcon holds iphone_typeicon.svg: three members whose names differ only by case
		/// or suffix, each with its own file.
		/// </summary>
		public const string iphone = "iphone.svg";
		public const string ipod = "ipod.svg";
		public const string layers_image = "layers-image.svg";
		public const string layers = "layers.svg";
		public const string link = "link.svg";
		public const string location_pin = "location-pin.svg";
		public const string location_user = "location-user.svg";
		public const string lock_locked = "lock-locked.svg";
		/// <summary>
		/// lock_locked_red extends the hyphenated lock-locked name with -red, unlike heart_red,
		/// which uses an underscore.
		/// </summary>
		public const string lock_locked_red = "lock-locked-red.svg";
		public const string lock_unlocked = "lock-unlocked.svg";
		public const string magic_wand = "magic-wand.svg";
		public const string magnet = "magnet.svg";
		public const string microphone = "microphone.svg";
		public const string monocle = "monocle.svg";
		public const string mp3_player = "mp3-player.svg";
		public const string music_note = "music-note.svg";
		public const string nootebook_1 = "notebook-1.svg";
		public const string notebook_2 = "notebook-2.svg";
		public const string paint_brush = "paint-brush.svg";
		public const string paint_bucket = "paint-bucket.svg";
		public const string paint_palette = "paint-palette.svg";
		public const string paint_roller = "paint-roller.svg";
		public const string pen_point_tip = "pen-point-tip.svg";
		public const string pencil_ruler = "pencil-ruler.svg";
		public const string picture_frame = "picture-frame.svg";
		public const string quill_ink = "quill-ink.svg";
		/// <summary>
		/// refresh and update are separate files, and update_available below is a third.
		/// </summary>
		public const string refresh = "refresh.svg";
		public const string update = "update.svg";
		public const string remote_control_hand = "remote-control-hand.svg";
		public const string remote_control_screen = "remote-control-screen.svg";
		public const string script = "script.svg";
		public const string server = "server.svg";
		/// <summary>
		/// settings (settings.svg) and Settings (Page_Engine_icon.svg) differ only in identifier
		/// case, yet name unrelated files.
		/// </summary>
		public const string settings = "settings.svg";
		public const string shield_cross = "shield-cross.svg";
		public const string shopping_cart_add = "shopping-cart-add.svg";
		public const string shopping_cart_remove = "shopping-cart-remove.svg";
		public const string skull = "skull.svg";
		public const string smart_device = "smart-device.svg";
		public const string sneakers = "sneakers.svg";
		public const string sofa = "sofa.svg";
		public const string stamp = "stamp.svg";
		public const string sub_woofer = "sub-woofer.svg";
		public const string syringe = "syringe.svg";
		public const string target = "target.svg";
		public const string teapot = "teapot.svg";
		public const string trash_can = "trash-can.svg";
		public const string umbrella = "umbrella.svg";
		public const string user_chat = "user-chat.svg";
		/// <summary>
		/// user holds user.svg. User holds User_top_menu.svg and UserSmall holds User_TypeIcon.svg.
		/// </summary>
		public const string user = "user.svg";
		public const string vector = "vector.svg";
		public const string windows = "windows.svg";
		public const string wrenches = "wrenches.svg";
		public const string write = "write.svg";
		/// <summary>
		/// update_available keeps underscores in its file name, breaking the hyphen pattern of the
		/// region.
		/// </summary>
		public const string update_available = "update_available.svg";
		/// <summary>
		/// Fullscreen starts with a capital letter inside the lower-case region. Its file,
		/// fullscreen.svg, is still lower case and differs from Fullscreen_Icon.svg further down.
		/// </summary>
		public const string Fullscreen = "fullscreen.svg";
		#endregion Nord icons

		/// <summary>
		/// These three share the SMSWall_ prefix. The stop picture is named StopWall because Stop
		/// is already taken by the Stop.svg constant, and a class cannot declare two members with
		/// one name.
		/// </summary>
		public const string Show = "SMSWall_show.svg";
		public const string Start = "SMSWall_start.svg";
		public const string StopWall = "SMSWall_stop.svg";

		/// <summary>
		/// These are the mini database pictures. Each has a full-size twin further down with the
		/// same name minus Mini, for example Database_MySQLMini
		/// (OzDatabaseConnection_MySQLMini.svg) and Database_MySQL
		/// (OzDatabaseConnection_MySQL.svg).
		/// </summary>
		public const string Database_SQLiteMini = "OzDatabaseConnection_SQLiteMini.svg";
		public const string Database_Db2Mini = "OzDatabaseConnection_Db2Mini.svg";
		public const string Database_InformixMini = "OzDatabaseConnection_InformixMini.svg";
		public const string Database_MSAccessMini = "OzDatabaseConnection_MSAccessMini.svg";
		public const string Database_MySQLMini = "OzDatabaseConnection_MySQLMini.svg";
		public const string Database_ODBCMini = "OzDatabaseConnection_ODBCMini.svg";
		public const string Database_OLEDBMini = "OzDatabaseConnection_OLEDBMini.svg";
		public const string Database_OracleMini = "OzDatabaseConnection_OracleMini.svg";
		public const string Database_PostgreSQLMini = "OzDatabaseConnection_PostgreSQLMini.svg";
		public const string Database_SQLAnywhereMini = "OzDatabaseConnection_SQLAnywhereMini.svg";
		public const string Database_SQLExpressMini = "OzDatabaseConnection_SQLExpressMini.svg";

		/// <summary>
		/// Default_image is a .png. Most application pictures that follow come as _desktop and
		/// _image pairs of .svg files.
		/// </summary>
		public const string Default_image = "Default_image.png";
		public const string _3DPrinter_desktop = "OzApp3DPrinter_desktop.svg";
		public const string _3DPrinter_image = "OzApp3DPrinter_image.svg";
		public const string Academy_image = "OzAppAcademy_image.svg";
		public const string AddressBook_desktop = "AddressBook_desktop.svg";
		public const string BulkMessenger_desktop = "OzAppDialer_desktop.svg";
		public const string BulkMessenger_image = "OzAppDialer_image.svg";
		public const string CameraManager_desktop = "OzAppCameraManager_desktop.svg";
		public const string CameraManager_image = "OzAppCameraManager_image.svg";
		public const string CameraRecorder_desktop = "OzAppCameraRecorder_desktop.svg";
		public const string CameraRecorder_image = "OzAppCameraManager_image.svg"; //The app does not have an icon, so we can use the same
		public const string CertMan_desktop = "OzAppCertManager_desktop.svg";
		public const string CertMan_image = "OzAppCertManager_image.svg";
		public const string ChatClient_desktop = "OzAppChat_desktop.svg";
		public const string ChatClient_image = "OzAppChat_image.svg";
		public const string ChatServer_desktop = "OzAppIM_desktop.svg";
		public const string ChatServer_image = "OzAppIM_image.svg";
		public const string Cluster_desktop = "OzAppCluster_desktop.svg";
		public const string Cluster_image = "OzAppCluster_image.svg";
		public const string ControlPanel_desktop = "OzAppControlPanel_desktop.svg";
		public const string ControlPanel_image = "OzAppControlPanel_image.svg";
		/// <summary>
		/// DatabaseApp has only an _image entry here, with no _desktop partner.
		/// </summary>
		public const string DatabaseApp_image = "OzAppDatabase_image.svg";
		public const string Hardware_Tester = "OzAppSensorManager_desktop.svg"; //use the SensorGateway icon
		public const string InvoiceMaker_desktop = "OzAppInvoiceMaker_desktop.svg";
		public const string InvoiceMaker_image = "OzAppInvoiceMaker_image.svg";
		public const string LicenseManager_desktop = "OzAppLicense_desktop.svg";
		public const string LicenseManager_image = "OzAppLicense_image.svg";
		/// <summary>
		/// The _NoMargin variant appends _no_margin to the same base file name.
		/// </summary>
		public const string OZEKI_App_image = "OZEKI_App_image.svg";
		public const string OZEKI_App_image_NoMargin = "OZEKI_App_image_no_margin.svg";
		public const string Pac_Man_desktop = "Pac-Man_desktop.svg";
		public const string PowerMonitor_desktop = "PowerMonitor_desktop.svg";
		public const string PowerMonitor_image = "PowerMonitor_image.svg";
		public const string ProtectionTester_desktop = "ProtectionTester_desktop.svg";
		public const string PushNotifServer_desktop = "PushNotifServer_desktop.svg";
		public const string PushNotifClient_desktop = "PushNotifClient_desktop.svg";
		public const string PushNotifServiceProvider_desktop = "PushNotifServiceProvider_desktop.svg";
		public const string RobotController_desktop = "RobotController_desktop.svg";
		/// <summary>
		/// The _old marker exists only in the identifier. The value is plain
		/// RobotController_image.svg.
		/// </summary>
		public const string RobotController_image_old = "RobotController_image.svg";
		/// <summary>
		/// This literal equals Hardware_Tester's. Each const holds its own copy of the string, so
		/// changing one leaves the other pointing at the old file.
		/// </summary>
		public const string SensorGateway_desktop = "OzAppSensorManager_desktop.svg";
		public const string SensorGateway_image = "OzAppSensorManager_image.svg";
		public const string SMSGateway_desktop = "OzAppSMSGw_desktop.svg";
		/// <summary>
		/// SMSGateway_image is a .png, while its _desktop partner is a .svg.
		/// </summary>
		public const string SMSGateway_image = "OzAppSMSGw_image.png";
		public const string SMSWall_desktop = "OzAppSMSWall_desktop.svg";
		public const string SMSWall_image = "OzAppSMSWall_image.svg";
		public const string Softphone_desktop = "OzAppSoftphone_desktop.svg";
		public const string Softphone_image = "OzAppSoftphone_image.svg";
		/// <summary>
		/// The smart-meter server and client each have three files: _desktop, _image and
		/// _StartMenu.
		/// </summary>
		public const string SmartMeter_Server_desktop = "SmartMeter_Server_desktop.svg";
		public const string SmartMeter_Server_image = "SmartMeter_Server_image.svg";
		public const string SmartMeter_Server_StartMenu = "SmartMeter_Server_StartMenu.svg";
		public const string SmartMeter_Client_desktop = "SmartMeter_Client_desktop.svg";
		public const string SmartMeter_Client_image = "SmartMeter_Client_image.svg";
		public const string SmartMeter_Client_StartMenu = "SmartMeter_Client_StartMenu.svg";
		public const string Snap_desktop = "OzAppSnap_desktop.svg";
		public const string Weboffice_desktop = "Weboffice_desktop.svg";
		public const string ResourceLibrary_desktop = "ResourceLibrary_desktop.svg";
		/// <summary>
		/// Publisher_desktop holds the same file name as ControlPanel_desktop. Editing one of the
		/// two constants does not change the other.
		/// </summary>
		public const string Publisher_desktop = "OzAppControlPanel_desktop.svg";

		public const string Checkmark = "OzCheckmark.png";

		/// <summary>
		/// The presence and chat pictures here mix formats. Away and Online have both .svg and .png
		/// files, while Busy and Offline have only a .png.
		/// </summary>
		public const string AddFriend = "OzAddFriend.svg";
		public const string AddFriend_white_PNG = "OzAddFriendLight.png";
		public const string ChatWindowPNG = "ChatWindow_top_menu.png";
		public const string ChatClient = "ChatClient_top_menu.png";
		public const string ChatServerSetup = "chat_server_top_menu.png";
		public const string ChatDirectories = "directories_top_menu.png";
		public const string DirectoryServer = "directory_server_top_menu.png";
		public const string DNS = "DNS_top_menu.png";
		public const string Log = "log_icon.png";
		public const string RelayController = "SuperNode_top_menu.png";
		public const string Away = "OzAway.svg";
		public const string Away_PNG = "OzAway.png";
		public const string Busy_PNG = "OzBusy.png";
		public const string Offline_PNG = "OzOffline.png";
		public const string Online = "OzOnline.svg";
		public const string Online_PNG = "OzOnline.png";

		/// <summary>
		/// ViewMenu is a .gif and its circled form is a .png named ViewMenu2. The base names differ
		/// beyond the extension.
		/// </summary>
		public const string ViewMenu = "ViewMenu.gif";
		public const string ViewMenu_circled = "ViewMenu2.png";

		public const string Alerts = "Alerts_top_menu.png";
		public const string ClusterIPAddress = "ClusterIP_top_menu.png";
		public const string BootDelay = "BootDelay_top_menu.png";
		/// <summary>
		/// These raster pictures come in coloured and grey pairs. The ticks and crosses are
		/// hyphenated files, and start and stop use -enabled and -disabled.
		/// </summary>
		public const string Green_tick = "green-tick.png";
		public const string Gray_tick = "grey-tick.png";
		public const string Red_X = "red-x.png";
		public const string Gray_X = "grey-x.png";
		public const string Green_start = "start-enabled.png";
		public const string Gray_start = "start-disabled.png";
		public const string Red_stop = "stop-enabled.png";
		public const string Gray_stop = "stop-disabled.png";

		public const string Plug_TypeIcon = "img_plug.png";

		/// <summary>
		/// The _TypeIcon identifiers in this run hold .png files with an img_ prefix, not the
		/// _TypeIcon file suffix.
		/// </summary>
		public const string SetupDatabase_TypeIcon = "img_setup_database.png";
		public const string SmartPhoneNotification_TypeIcon = "img_notification_content.png";
		public const string SystemConfig_TypeIcon = "img_config_system.png";

		/// <summary>
		/// The _png_TypeIcon constants share base names with the .svg constants just below. For
		/// example, AddressbookExcel_png_TypeIcon holds addressbook_excel.png and AddressbookExcel
		/// holds addressbook_excel.svg.
		/// </summary>
		public const string AddressbookExcel_png_TypeIcon = "addressbook_excel.png";
		public const string AddressbookDatabase_png_TypeIcon = "addressbook_database.png";
		public const string AddressbookLDAP_png_TypeIcon = "addressbook_LDAP.png";
		public const string Performance_TypeIcon = "img_performance_monitor.png";

		/// <summary>
		/// Addressbook_TypeIcon points at a _Standard_mini .svg, and Addressbook at
		/// img_addressbook.svg. Neither is the AddressBook _top_menu file.
		/// </summary>
		public const string Addressbook_TypeIcon = "addressbook_Standard_mini.svg";
		public const string SmartPhoneNotification = "img_notification.svg";
		public const string Addressbook = "img_addressbook.svg";
		public const string AddressbookExcel = "addressbook_excel.svg";
		public const string AddressbookDatabase = "addressbook_database.svg";
		public const string AddressbookLDAP = "addressbook_LDAP.svg";
		public const string Performance = "img_performance.svg";
		public const string GlobeMap = "img_world.svg";

		/// <summary>
		/// These raster minis use the Oz prefix with a Mini or feature suffix. Several have .svg
		/// full-size forms elsewhere, such as Microphone (OzAudioFile.svg) for Microphone_mini
		/// (OzAudioFileMini.png).
		/// </summary>
		public const string AV_mini = "OzPictureFile_PhotographedMini.png";
		public const string LandlineTelephone = "OzTelephone.png";
		public const string Microphone_mini = "OzAudioFileMini.png";
		public const string SMS_Modem_mini = "OzSMSClient_ModemMini.png";
		public const string VoIP_PBX = "OzTelephoneVoIP.png";
		public const string VoIP_Service = "OzTelephoneVoIP_Provider.png";
		public const string GSM_PSTN = "OzTelephoneVoIP_PSTN.png";

		/// <summary>
		/// The three share pictures differ only by colour word. The file name spells grey while the
		/// identifier spells gray.
		/// </summary>
		public const string Share_white_mini = "Share_white.svg";
		public const string Share_colored_mini = "Share_colored.svg";
		public const string Share_gray_mini = "Share_grey.svg";

		#region "icons for SMS messages"
		/// <summary>
		/// This region holds the .png mini forms of SMS message types. The .svg full forms sit in
		/// the message-type region further down under the same names without _mini.
		/// </summary>
		public const string Barcode_mini = "OzSMSMessage_BarcodeMessageMini.png";
		public const string BinaryXML_mini = "OzSMSMessage_BinaryXMLMini.png";
		public const string BusinessCard_mini = "OzSMSMessage_BusinessCardMini.png";
		public const string CalendarEntry_mini = "OzSMSMessage_CalendarEntryMini.png";
		public const string Indication_mini = "OzSMSMessage_IndicationMessagesMini.png";
		public const string IndicationEmail_mini = "OzSMSMessage_Indication_EmailMini.png";
		public const string IndicationFax_mini = "OzSMSMessage_Indication_FaxMini.png";
		public const string IndicationVideo_mini = "OzSMSMessage_Indication_VideoMini.png";
		public const string IndicationVoice_mini = "OzSMSMessage_Indication_VoiceMini.png";
		public const string OMA_OTA_Settings_mini = "OzSMSMessage_OMA_OTA_SettingsMini.png";
		/// <summary>
		/// GPRS_Settings and GSM_CSD are full-size .png files. Each has its own Mini .png right
		/// after it.
		/// </summary>
		public const string GPRS_Settings = "OzSMSMessage_Settings_GPRS.png";
		public const string GPRS_Settings_mini = "OzSMSMessage_Settings_GPRSMini.png";
		public const string GSM_CSD = "OzSMSMessage_Settings_GSM_CSD.png";
		public const string GSM_CSD_mini = "OzSMSMessage_Settings_GSM_CSDMini.png";
		public const string TextMessage_mini = "OzSMSMessage_TextMessageMini.png";
		public const string WAP_BrowserSettings_mini = "OzSMSMessage_WAP_BrowserSettingsMini.png";
		public const string WAP_BrowserSettings_GSM_CSD_mini = "OzSMSMessage_WAP_BrowserSettings_GSM_CSDMini.png";
		public const string WAP_OTA_SyncML_Settings_mini = "OzSMSMessage_WAP_OTA_SyncML_SettingsMini.png";
		public const string WebpageBookmark_mini = "OzSMSMessage_WebpageBookmarkMini.png";
		public const string WebpageLink_mini = "OzSMSMessage_WebpageLinkMini.png";
		public const string WebpageLink_ServiceIndication_mini = "OzSMSMessage_WebpageLink_ServiceIndicationMini.png";
		public const string WebpageLink_ServiceLoading_mini = "OzSMSMessage_WebpageLink_ServiceLoadingMini.png";
		#endregion

		/// <summary>
		/// Smiley holds Emoji_top_menu.png, a different file from the lower-case smiley
		/// (smiley.svg).
		/// </summary>
		public const string Smiley = "Emoji_top_menu.png";
		public const string AlertUser = "IgnoreList_top_menu.png";
		public const string SMSmessage = "SendSMS_top_menu.png";
		public const string SMS_modem = "SMS_Modem_top_menu.png";
		public const string WelcomeMessage = "WelcomeMessage_top_menu.png";

		public const string FoldersInbox = "FoldersInbox.svg";
		public const string FoldersOutbox = "FoldersOutbox.svg";
		public const string GarbageTruck = "GarbageTruck.svg";
		public const string AddButton = "addbutton.svg";
		public const string Fullscreen_Icon = "Fullscreen_Icon.svg";

		/// <summary>
		/// Each map marker is a .png named googleMap_ plus the vehicle or subject, and the
		/// identifier repeats that word after Marker_.
		/// </summary>
		public const string Marker_Airplane = "googleMap_Airplane.png";
		public const string Marker_Boat = "googleMap_Boat.png";
		public const string Marker_Car = "googleMap_Car.png";
		public const string Marker_Cycle = "googleMap_Cycle.png";
		public const string Marker_Drone = "googleMap_Drone.png";
		public const string Marker_MotorBike = "googleMap_MotorBike.png";
		public const string Marker_Pedestrian_Female = "googleMap_Pedestrian_Female.png";
		public const string Marker_Pedestrian_Male = "googleMap_Pedestrian_Male.png";
		public const string Marker_Rocket = "googleMap_Rocket.png";
		public const string Marker_Satellite = "googleMap_Satellite.png";
		public const string Marker_Smartphone = "googleMap_Smartphone.png";
		public const string Marker_Train = "googleMap_Train.png";
		public const string Marker_Truck = "googleMap_Truck.png";

		public const string Arrow_4Direction = "arrow_4direction.svg";
		public const string Streamer_Background = "streamer_background.png";

		public const string HDDIcon = "OzHDDIcon.png";
		public const string FilterIcon = "filter_icon.svg";

		/// <summary>
		/// The certificate pictures mix formats. The CA mini is .svg while the other three are
		/// .png. The _TypeIcon forms further down are all .svg.
		/// </summary>
		public const string Certificate_CA_MiniIcon = "OzCertificateConfig_SelfSigned_CA_Mini.svg";
		public const string Certificate_Sigend_MiniIcon = "OzCertificateConfig_SelfSigned_Mini.png";
		public const string Certificate_Upload_TypeIcon = "OzCertificateConfig_Uploaded.png";
		public const string Certificate_Upload_MiniIcon = "OzCertificateConfig_UploadedMini.png";

		/// <summary>
		/// These three product images share the _image.png ending.
		/// </summary>
		public const string Ozeki10_image = "Ozeki10_image.png";
		public const string OzekiNG_image = "OzekiNG_image.png";
		public const string OzekiSDK_image = "OzekiSDK_image.png";

		public const string OzApp_Installer_image = "OzApp_installer_image.png";

		public const string KeepMoney = "keep_money.svg";
		public const string Pay = "pay.svg";

		/// <summary>
		/// Both file names are long runs of underscore-joined parts with a single dot before svg,
		/// so they keep to the one-dot rule.
		/// </summary>
		public const string GoogleFonts_ArrowBack = "arrow_back_24dp_000000_FILL0_wght600_GRAD0_opsz40.svg";
		public const string GoogleFonts_QrCode = "qr_code_24dp_1F1F1F_FILL0_wght200_GRAD0_opsz40.svg";

		//TypeIcons
		public const string Application = "OzApp_icon.svg";
		/// <summary>
		/// From here the _TypeIcon suffix marks the small picture of a subject whose larger picture
		/// often carries _top_menu. For example, LandscapeSmall holds Landscape_TypeIcon.svg and
		/// Landscape holds Landscape_top_menu.svg.
		/// </summary>
		public const string Brain = "Brain_TypeIcon.svg";
		public const string CogSmall = "Cog_TypeIcon.svg";
		public const string LandscapeSmall = "Landscape_TypeIcon.svg";
		public const string Signature = "Signature_TypeIcon.svg";

		/// <summary>
		/// These are the larger address-book pictures. Their mini forms hold the same name plus
		/// Mini, for example AddrBook_Excel (OzAddressBook_Excel.svg) and Excel_mini
		/// (OzAddressBook_ExcelMini.svg).
		/// </summary>
		public const string AddrBook_Standard = "OzAddressBook_Standard.svg";
		public const string AddrBook_Copy = "OzAddressBook_Copy.svg";
		public const string AddrBook_CSV = "OzAddressBook_CSV.svg";
		/// <summary>
		/// AddrBook_CSV_mini_old points at a .png whose base name, OzCSV_File, shares nothing with
		/// OzAddressBook_CSV.
		/// </summary>
		public const string AddrBook_CSV_mini_old = "OzCSV_File.png";
		public const string AddrBook_Excel = "OzAddressBook_Excel.svg";
		public const string AddrBook_Import = "OzAddressBook_Import.svg";
		public const string AddrBook_JSON = "OzAddressBook_JSON.svg";
		public const string AddrBook_LDAP = "OzAddressBook_LDAP.svg";
		public const string AddrBook_Merge = "OzAddressBook_Merge.svg";
		public const string AddrBook_RadiusAuthentication = "RadiusAuthentication.svg";
		public const string AddrBook_SQL = "OzAddressBook_SQL.svg";
		public const string AddrBook_TXT = "OzAddressBook_TXT.svg";
		public const string AddrBook_XLSX = "OzAddressBook_XLSX.svg";
		public const string AddrBook_XML = "OzAddressBook_XML.svg";

		/// <summary>
		/// The Web variant appends Web to the buzzer file's base name. The Text2Speech pictures
		/// below follow the same pattern and add a Windows form.
		/// </summary>
		public const string AudioBuzzer = "OzAudioBuzzerIcon.svg";
		public const string AudioBuzzerWeb = "OzAudioBuzzerIconWeb.svg";

		public const string CasetteSmall = "Cassette_TypeIcon.svg";

		public const string Headset = "Headset_TypeIcon.svg";

		public const string Text2Speech = "OzText2Speech.svg";
		public const string Text2SpeechWeb = "OzText2SpeechWeb.svg";
		public const string Text2SpeechWin = "OzText2SpeechWindows.svg";

		/// <summary>
		/// Most contact-detail pictures use the OzContactDetail_ prefix. Twitter holds an
		/// OzConnection_ file and Facebook holds a plain facebook.svg.
		/// </summary>
		public const string Description = "OzContactDetail_Description.svg";
		public const string Skype = "OzContactDetail_SkypeName.svg";
		public const string EmailAddress = "OzContactDetail_EmailAddress.svg";
		public const string Phone = "OzContactDetail_PhoneNumber.svg";
		public const string Twitter = "OzConnection_Twitter.svg";
		public const string Facebook = "facebook.svg";
		public const string LinkedIn = "OzContactDetail_Linkedin.svg";
		public const string Webpage = "OzContactDetail_Webpage.svg";
		public const string Other = "OzContactDetail_Other.svg";

		public const string SIP_Config = "SoftphoneConfig_TypeIcon.svg";

		/// <summary>
		/// These are the small user pictures. ThreeUsersSmall uses an Oz..._icon file rather than
		/// the _TypeIcon suffix of its neighbours.
		/// </summary>
		public const string ConnectionSmall = "Connection_TypeIcon.svg";
		public const string UserSmall = "User_TypeIcon.svg";
		public const string TwoUsersSmall = "TwoUsers_TypeIcon.svg";
		public const string ThreeUsersSmall = "OzUserGroup_icon.svg";
		public const string UserAuthProvider = "AuthenticationProvider_TypeIcon.svg";
		public const string OzekiRemoteUser = "OzP2PRemoteUser.svg";

		/// <summary>
		/// Modbus has a plain logo and a _colored logo. The slave picture is named _colored in the
		/// identifier only.
		/// </summary>
		public const string ModbusLogo = "ModbusLogo_TypeIcon.svg";
		public const string ModbusLogo_colored = "ModbusLogo_TypeIcon_colored.svg";
		public const string ModbusSlave_colored = "ModbusSlave_TypeIcon.svg";
		public const string Modbus_IP_connection = "Modbus_IP_Connection_TypeIcon.svg";
		public const string Relay = "Relay_TypeIcon.svg";
		public const string RS485_Serial = "RS485_serial.svg";

		/// <summary>
		/// The configuration pictures here use Oz..._icon and Page_..._icon files. Identifiers such
		/// as Settings and Services do not match their file stems.
		/// </summary>
		public const string Connections = "OzConnectionManager_icon.svg";
		public const string Routes = "Page_Routing_icon.svg";
		public const string Settings = "Page_Engine_icon.svg";
		public const string Services = "PC_Icon.svg";
		public const string DefaultConnections = "OzCommunicationConfig.svg";
		public const string GeneralSettings = "OzSystemConfig_icon.svg";
		public const string PC_Config = "FileExchangeConfig_Toolbar.svg";
		public const string Router_Config = "OzServiceConfig_icon.svg";
		public const string OzekiDesktop_Config = "OzConf_Desktop_icon.svg";
		public const string Log_Config = "OzLogConsumerFileConfig_icon.svg";
		public const string Limit_Config = "OzLimitConfig_icon.svg";
		public const string Chat_domain = "OzP2PServerLocal_Icon.svg";
		public const string Service_NetworkMessaging = "OzSMSServiceSMPP_Icon.svg";

		/// <summary>
		/// The virtual port pictures share a serial_ prefix and end with the transport: usb,
		/// virtual, gui, stdio, tcp or udp.
		/// </summary>
		public const string Virtual_Serial_USB = "serial_usb.svg";
		public const string Virtual_Serial_port = "serial_virtual.svg";
		public const string Virtual_GUI_port = "serial_gui.svg";
		public const string Virtal_Process_StdIO = "serial_stdio.svg";
		public const string Virtual_TCP = "serial_tcp.svg";
		public const string Virtual_UDP = "serial_udp.svg";

		public const string EventsSmall = "Page_Events_icon.svg";
		public const string Reset = "Page_SystemReset_icon.svg";

		public const string Email = "OzEmailClient.svg";
		public const string EnvelopeSmall = "Envelope_TypeIcon.svg";
		public const string Email_SymbolSmall = "email@_TypeIcon.svg";

		public const string Authentication_TypeIcon = "Authentication_TypeIcon.svg";
		public const string Chat_UserSmall = "ChatUser_TypeIcon.svg";
		public const string HandShake = "OzP2PUserFriendship.svg";

		public const string COM_port_Config = "OzPortConfig_icon.svg";
		public const string Serial = "USBIcon.svg";

		#region GPIO
		/// <summary>
		/// The GPIO region has three kinds of file for many devices. The ...TypeIcon file is the
		/// device picture, files with an action suffix such as _Turn show one operation, and
		/// ...CircuitSymbol files give the wiring symbol. For example, Servo_Controller, Servo_Turn
		/// and Servo_Circuit are all servo pictures.
		/// </summary>
		public const string Analog_Sensor = "AnalogSensorControllerTypeIcon.svg";
		public const string Button_Controller = "ButtonControllerTypeIcon.svg";
		public const string Gyro_Controller = "GyroControllerMPU6050TypeIcon.svg";
		public const string Joystick_Controller = "JoystickControllerTypeIcon.svg";
		public const string NFC_Reader = "NfcControllerTypeIcon.svg";
		public const string OpticalGate_Controller = "OpticalGateControllerTypeIcon.svg";
		public const string DHT_Controller = "OzDHTController_TypeIcon.svg";
		public const string Keyboard_Controller = "OzKeyboardController.svg";
		public const string Lidar = "Lidar_TypeIcon.svg";
		public const string RGB_Sensor = "OzRGB_Sensor_TypeIcon.svg";
		public const string RotaryEncoder = "RotaryControllerTypeIcon.svg";
		public const string Ultrasonic_Controller = "UltraSonicControllerTypeIcon.svg";

		/// <summary>
		/// The smart-meter type icons split into the meter, its addresses and its readings.
		/// SmartMeter_black holds the mini form, SmartMeter_mini.svg.
		/// </summary>
		public const string SmartMeter = "SmartMeter_TypeIcon.svg";
		public const string SmartMeter_Addresses = "MeterAddresses_TypeIcon.svg";
		public const string SmartMeter_Reading = "MeterReading_TypeIcon.svg";

		public const string Buzzer_Controller = "BuzzerControllerTypeIcon.svg";
		public const string DCmotor_Controller = "DCMotorControllerL298NTypeIcon.svg";
		public const string LCD_Display = "LcdControllerTypeIcon.svg";
		public const string RGB_LED_Controller = "RgbLedControllerTypeIcon.svg";
		public const string Servo_Controller = "ServoControllerTypeIcon.svg";
		public const string StepperMotor_MultiController = "StepperMotorMultiControllerTypeIcon.svg";
		public const string Switch_Controller = "SwitchControllerTypeIcon.svg";
		public const string Temperature_Controller = "TemperatureControllerTypeIcon.svg";

		public const string VR = "VR_TypeIcon.svg";

		/// <summary>
		/// The file name starts with a digit, 433, but a C# identifier cannot, so the identifier
		/// starts with RF instead. The circuit symbol further down keeps the same file prefix.
		/// </summary>
		public const string RF433MHz_Transceiver = "433MhzTransceiverTypeIcon.svg";
		public const string IR_Transceiver = "IR_Transceiver.svg";
		public const string EEPROM_Manager = "OzEEPROMController_icon.svg";
		public const string ID_Manager = "OzIDManager.svg";
		public const string RF24_Transceiver = "OzRF24TransceiverTypeIcon.svg";
		/// <summary>
		/// Register_Controller and Timer_Controller are .png, while the other GPIO device pictures
		/// around them are .svg.
		/// </summary>
		public const string Register_Controller = "OzRegisterController_icon.png";
		public const string Timer_Controller = "OzTimerTypeIcon.png";

		/// <summary>
		/// The threshold picture appends _Threshold to the analog sensor's type-icon base name.
		/// </summary>
		public const string AnalogSensorController_Threshold = "AnalogSensorControllerTypeIcon_Threshold.svg";

		public const string LCD_Display_Backlight = "LcdController_DisplaySetBacklight.svg";
		public const string LCD_Display_Size = "LcdController_DisplaySize.svg";
		public const string LCD_Display_Write = "LcdController_DisplayWrite.svg";

		public const string Servo_Details = "ServoControllerTypeIcon_Details.svg";
		public const string Servo_Turn = "ServoControllerTypeIcon_Turn.svg";

		public const string StepperMotor_EndStop = "StepperMotorMultiControllerTypeIcon_EndStop.svg";
		public const string StepperMotor_Move = "StepperMotorMultiControllerTypeIcon_Move.svg";
		public const string StepperMotor_Stop = "StepperMotorMultiControllerTypeIcon_Stop.svg";

		public const string RF433MHz_Transceiver_Circuit = "433MhzTransceiverCircuitSymbol.svg";
		public const string Button_Circuit = "ButtonControllerCircuitSymbol.svg";
		public const string Buzzer_Circuit = "BuzzerControllerCircuitSymbol.svg";
		public const string DCmotor_Circuit = "DCMotorControllerL298NCircuitSymbol.svg";
		public const string Gyro_Circuit = "GyroControllerMPU6050CircuitSymbol.svg";
		public const string Joystick_Circuit = "JoystickControllerCircuitSymbol.svg";
		public const string LCD_Display_Circuit = "LcdControllerCircuitSymbol.svg";
		public const string NFC_Reader_Circuit = "NfcControllerCircuitSymbol.svg";
		public const string OpticalGate_Circuit = "OpticalGateControllerCircuitSymbol.svg";
		public const string RGB_LED_Circuit = "RgbLedControllerCircuitSymbol.svg";
		public const string RotaryEncoder_Circuit = "RotaryControllerCircuitSymbol.svg";
		public const string Servo_Circuit = "ServoControllerCircuitSymbol.svg";
		public const string StepperMotor_Circuit = "StepperMotorMultiControllerCircuitSymbol.svg";
		public const string Switch_Circuit = "SwitchControllerCircuitSymbol.svg";
		public const string TemperatureSensor_Circuit = "TemperatureControllerCircuitSymbol.svg";
		public const string Ultrasonic_Circuit = "UltraSonicControllerCircuitSymbol.svg";

		public const string Flashlight_TypeIcon = "Flashlight_TypeIcon.svg";
		public const string TextRecognizer_TypeIcon = "OzAndroidOCR.svg";
		#endregion

		/// <summary>
		/// These are the full-size database pictures matching the Mini set above. Database_SQL and
		/// Database_SQLSMS use SQL_..._TypeIcon files with no Mini partner.
		/// </summary>
		public const string Database_SQLite = "OzDatabaseConnection_SQLite.svg";
		public const string Database_Db2 = "OzDatabaseConnection_Db2.svg";
		public const string Database_Informix = "OzDatabaseConnection_Informix.svg";
		public const string Database_MSAccess = "OzDatabaseConnection_MSAccess.svg";
		public const string Database_MySQL = "OzDatabaseConnection_MySQL.svg";
		public const string Database_ODBC = "OzDatabaseConnection_ODBC.svg";
		public const string Database_OLEDB = "OzDatabaseConnection_OLEDB.svg";
		public const string Database_Oracle = "OzDatabaseConnection_Oracle.svg";
		public const string Database_PostgreSQL = "OzDatabaseConnection_PostgreSQL.svg";
		public const string Database_SQL = "SQL_Database_TypeIcon.svg";
		public const string Database_SQLAnywhere = "OzDatabaseConnection_SQLAnywhere.svg";
		public const string Database_SQLExpress = "OzDatabaseConnection_SQLExpress.svg";
		public const string Database_SQLSMS = "SQL_SMS_TypeIcon.svg";

		public const string CameraSmall = "Camera_TypeIcon.svg";

		public const string DatabaseConnection = "OzDatabaseConnection.svg";

		public const string Eye = "Eye_TypeIcon.svg";

		/// <summary>
		/// GPIO_pin and RaspberryPi share the OzCRaspberry prefix in their file names.
		/// </summary>
		public const string GPIO_pin = "OzCRaspberryGPIOPin_TypeIcon.svg";
		public const string GPS = "GPSTypeIcon.svg";
		/// <summary>
		/// GPS_Windows appends _Windows to the GPS type-icon base name.
		/// </summary>
		public const string GPS_Windows = "GPSTypeIcon_Windows.svg";

		public const string Microphone = "OzAudioFile.svg";

		public const string GamePadSmall = "MoveFinger_TypeIcon.svg";

		public const string RaspberryPi = "OzCRaspberryPi_TypeIcon.svg";

		public const string ReplyEnvelope = "ReplyEnvelope_TypeIcon.svg";

		public const string SMS = "OzSMSMessage.svg";
		public const string Social = "OzC_Social_icon.svg";
		/// <summary>
		/// The speech-to-text family has a plain file, a _Win file and a _JS file, all with one
		/// .svg dot.
		/// </summary>
		public const string Speech_to_Text_Win = "Speech_to_Text_Win.svg";
		public const string Speech_to_Text = "Speech_to_Text.svg";
		public const string Speech_to_Text_JS = "Speech_to_Text_JS.svg";

		public const string Telephone = "OzTelephone_TypeIcon.svg";

		public const string PBX = "PBX_TypeIcon.svg";

		/// <summary>
		/// Web and Web_plus_PC are distinct type icons, and ConnectionGroup sits between them.
		/// </summary>
		public const string Web = "OzC_Net_TypeIcon.svg";
		public const string ConnectionGroup = "OzConnectionGroup_TypeIcon.svg";
		public const string Web_plus_PC = "NetPlusPC_TypeIcon.svg";

		/// <summary>
		/// Camera sources come first, then camera filters. The filters share the OzCamFilter_
		/// prefix, and the licence plate filter is the only .png among them, with Numberplate in
		/// its file name.
		/// </summary>
		public const string Camera_MJPEG = "OzMJPEGCamera.svg";
		public const string Camera_SplitviewSmall = "SplitviewCamera_TypeIcon.svg";
		public const string Camera_RTSP = "OzRTSPCamera.svg";
		public const string Camera_USB = "OzUSBCamera.svg";
		public const string CamFilter_barcode = "OzCamFilter_Barcode.svg";
		public const string CamFilter_circle = "OzCamFilter_Circle.svg";
		public const string CamFilter_face = "OzCamFilter_FaceDetector.svg";
		public const string CamFilter_line = "OzCamFilter_Line.svg";
		public const string CamFilter_motion = "OzCamFilter_Motion.svg";
		public const string CamFilter_licenseplate = "OzCamFilter_Numberplate.png";

		/// <summary>
		/// The four recording modes each have one _TypeIcon file named after the mode.
		/// </summary>
		public const string Record_Continuously = "ContinuousRecording_TypeIcon.svg";
		public const string Record_EventDriven = "EventDrivenRecording_TypeIcon.svg";
		public const string Record_Manually = "ManualRecording_TypeIcon.svg";
		public const string Record_Periodically = "PeriodicRecording_TypeIcon.svg";

		public const string CleanupSmall = "Cleanup_TypeIcon.svg";
		/// <summary>
		/// The simple recording-jobs icon is the _v2 file, while the detailed one is the plain
		/// RecordingJobs_TypeIcon.svg.
		/// </summary>
		public const string RecordingJobs_simple = "RecordingJobs_v2_TypeIcon.svg";
		public const string RecordingJobs_detailed = "RecordingJobs_TypeIcon.svg";

		public const string GoogleMaps = "GoogleMaps_TypeIcon.svg";
		public const string GoogleMaps_Marker = "GoogleMaps_LocationMarker.svg";

		/// <summary>
		/// The notification pictures here are full size. Their mini forms are Ozeki_mini,
		/// Google_mini and Apple_mini (Notif_..._mini), plus Notification_black for the generic
		/// mini.
		/// </summary>
		public const string Notification = "Notif_TypeIcon.svg";
		public const string Notification_Ozeki = "Notif_Ozeki.svg";
		public const string Notification_Google = "Notif_Google.svg";
		public const string Notification_Apple = "Notif_Apple.svg";

		public const string Application_AppStarter = "OzC_AppStarter_TypeIcon.svg";
		public const string Application_RemoteOzeki = "OzP2PRemoteOzeki.svg";
		public const string Application_SSH = "SSH_TypeIcon.svg";
		public const string SMPP = "OzSMSClient_SMPP.svg";
		public const string SMS_Modem = "OzSMSClient_Modem.svg";
		public const string Share = "Share_TypeIcon.svg";
		public const string ShareConnection = "ShareConnection_TypeIcon.svg";
		public const string ShareGPS = "ShareGPS_TypeIcon.svg";
		public const string Subscribe = "Pen_TypeIcon.svg";

		/// <summary>
		/// NG holds NG_TypeIcon.svg and NG_mini holds NG_Mini.svg: two sizes under different
		/// suffixes.
		/// </summary>
		public const string NG = "NG_TypeIcon.svg";

		#region "Icons for Message types"
		/// <summary>
		/// This region holds the .svg full forms of the SMS message-type pictures. BarcodeSmall and
		/// IndicationSmall carry Small in the identifier even though these are the larger files.
		/// </summary>
		public const string BarcodeSmall = "OzSMSMessage_BarcodeMessage.svg";
		public const string BinaryXML = "OzSMSMessage_BinaryXML.svg";
		public const string BusinessCard = "OzSMSMessage_BusinessCard.svg";
		public const string CalendarEntry = "OzSMSMessage_CalendarEntry.svg";
		public const string IndicationSmall = "OzSMSMessage_Indication_Combined.svg";
		public const string IndicationEmail = "OzSMSMessage_Indication_Email.svg";
		public const string IndicationFax = "OzSMSMessage_Indication_Fax.svg";
		public const string IndicationVideo = "OzSMSMessage_Indication_Video.svg";
		public const string IndicationVoice = "OzSMSMessage_Indication_Voice.svg";
		public const string MultimediaMessage = "OzSMSMessage_MultimediaMessage.svg";
		public const string NexmoTypeIcon = "OzNexmo_TypeIcon.svg";
		public const string OMA_OTA_Settings = "OzSMSMessage_OMA_OTA_Settings.svg";
		public const string WAP_BrowserSettings = "OzSMSMessage_WAP_BrowserSettings.svg";
		public const string WAP_BrowserSettings_GPRS = "OzSMSMessage_WAP_BrowserSettings_GPRS.svg";
		public const string WAP_BrowserSettings_GSM_CSD = "OzSMSMessage_WAP_BrowserSettings_GSM_CSD.svg";
		public const string WAP_BrowserSettings_GSM_SMS = "OzSMSMessage_WAP_BrowserSettings_GSM_SMS.svg";
		public const string WAP_BrowserSettings_USSD_SMS = "OzSMSMessage_WAP_BrowserSettings_GSM_USSD.svg";
		public const string WAP_BrowserSettings_IS136_CSD = "OzSMSMessage_WAP_BrowserSettings_IS136_CSD.svg";
		public const string WAP_OTA_SyncML_Settings = "OzSMSMessage_WAP_OTA_SyncML_Settings.svg";
		public const string WebpageBookmark = "OzSMSMessage_WebpageBookmark.svg";
		public const string WebpageLink = "OzSMSMessage_WebpageLink.svg";
		public const string WebpageLink_ServiceIndication = "OzSMSMessage_WebpageLink_ServiceIndication.svg";
		public const string WebpageLink_ServiceLoading = "OzSMSMessage_WebpageLink_ServiceLoading.svg";
		#endregion

		/// <summary>
		/// The antenna picture stands alone with no _TypeIcon suffix.
		/// </summary>
		public const string SMSConnection_Antenna = "OzSMSConnectionAntenna.svg";

		/// <summary>
		/// The four SNMP type icons name query, query-to-SMS, trap and SMS-to-trap files.
		/// </summary>
		public const string SNMPQueires = "SNMPqueires_TypeIcon.svg";
		public const string SNMPQueryToSMS = "SNMPqueryToSMS_TypeIcon.svg";
		public const string SNMPTrap = "SNMPTraps_TypeIcon.svg";
		public const string SMSToTrap = "SMSToSNMPTrap_TypeIcon.svg";

		/// <summary>
		/// The leading underscore is again required because the identifiers would otherwise start
		/// with a digit. These are the _TypeIcon forms of the earlier 3D printer pictures.
		/// </summary>
		public const string _3DPrinterJobs_TypeIcon = "3DPrinterJobs_TypeIcon.svg";
		public const string _3DPrinterCube_TypeIcon = "3DPrinterCube_TypeIcon.svg";
		public const string _3DPrinterDisc_TypeIcon = "3DPrinterDisc_TypeIcon.svg";

		/// <summary>
		/// These _TypeIcon EV3 files are the larger forms of the _mini set above. The colour sensor
		/// is again Colour in the file but Color in the identifier.
		/// </summary>
		public const string EV3_Battery = "EV3_Battery_TypeIcon.svg";
		public const string EV3_Beacon = "EV3_Beacon_TypeIcon.svg";
		public const string EV3_Brick = "EV3_Brick_TypeIcon.svg";
		public const string EV3_ColorSensor = "EV3_ColourSensor_TypeIcon.svg";
		public const string EV3_Connection = "EV3_Connection_TypeIcon.svg";
		public const string EV3_GyroSensor = "EV3_GyroSensor_TypeIcon.svg";
		public const string EV3_Infrared = "EV3_Infrared_TypeIcon.svg";
		public const string EV3_LED = "EV3_LED_TypeIcon.svg";
		public const string EV3_Servo = "EV3_Servo_TypeIcon.svg";
		public const string EV3_TouchSensor = "EV3_TouchSensor_TypeIcon.svg";
		public const string EV3_Ultrasonic = "EV3_Ultrasonic_TypeIcon.svg";
		public const string EV3_Speaker = "EV3_Speaker_TypeIcon.svg";

		/// <summary>
		/// The course, lecture, question and result pictures share the Oz..._TypeIcon pattern.
		/// </summary>
		public const string Course_TypeIcon = "OzCourse_TypeIcon.svg";
		public const string Lecture_TypeIcon = "OzLecture_TypeIcon.svg";
		public const string Question_TypeIcon = "OzQuestion_TypeIcon.svg";
		public const string Result_TypeIcon = "OzResult_TypeIcon.svg";

		/// <summary>
		/// FTP and the web-language pictures come in mini and type-icon pairs, such as
		/// ASP_CS_MiniIcon and ASP_CS_TypeIcon.
		/// </summary>
		public const string Snap_Mini = "OzAppSnap_Mini.svg";
		public const string FTP_Ext = "OzFTP_TypeIcon.svg";
		public const string FTP_ExtMini = "OzFTP_TypeIconMini.svg";
		public const string ASP_CS_MiniIcon = "ASPNetCSMiniIcon.svg";
		public const string ASP_CS_TypeIcon = "ASPNetCSTypeIcon.svg";
		public const string ASP_VB_MiniIcon = "ASPNetVBMiniIcon.svg";
		public const string ASP_VB_TypeIcon = "ASPNetVBTypeIcon.svg";
		public const string PHP_MiniIcon = "PHPMiniIcon.svg";
		public const string PHP_TypeIcon = "PHPTypeIcon.svg";

		/// <summary>
		/// The certificate _TypeIcon files are .svg, and their mini forms are listed earlier.
		/// </summary>
		public const string Certificate_CA_TypeIcon = "OzCertificateConfig_SelfSigned_CA_TypeIcon.svg";
		public const string Certificate_Signed_TypeIcon = "OzCertificateConfig_SelfSigned_TypeIcon.svg";

		public const string Voting_TypeIcon = "Voting_TypeIcon.svg";

		/// <summary>
		/// IPhone_TypeIcon's file, iphone_typeicon.svg, is all lower case, unlike the mixed-case
		/// _TypeIcon files around it.
		/// </summary>
		public const string IPhone_TypeIcon = "iphone_typeicon.svg";

		public const string Backup = "Backup_TypeIcon.svg";

		/// <summary>
		/// Overrides a base-class property, so it is read without parentheses despite its Get
		/// prefix. It returns the same literal on every read and needs no other state.
		/// </summary>
		public override string GetName
		{
			get { return "Icons"; }
		}

		/// <summary>
		/// Returns a fixed literal on every read. Nothing in this class varies the description.
		/// </summary>
		public override string GetDescription
		{
			get { return "Menu plus horizontal toolbar icons"; }			
		}

		/// <summary>
		/// Reuses the Landscape constant, so the resource's own icon resolves to
		/// Landscape_top_menu.svg. Changing Landscape's value changes this result too.
		/// </summary>
		public override string GetIcon { get { return Landscape; } }

		/// <summary>
		/// Returns a fixed 0 on every read. Any ordering among resource sets depends on how
		/// OzIconResource's consumers compare this value.
		/// </summary>
		public override int Order { get { return 0; } }
	}
}
