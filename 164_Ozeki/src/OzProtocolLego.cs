/*
 * Implements the framed byte protocol used to talk to the EV3 brick over a lower transport layer,
 * along with static helpers and byte constants that device classes use to build commands. Outgoing
 * PDUs get a two-byte length header in PerformSendData. Incoming data has the accept text removed
 * and is then buffered and split into frames by the same header in
 * ProcessDataReceivedFromLayerBelow. PerformConnect sends a first command and reports Connecting;
 * pduReceived switches to Connected only when a matching reply arrives, and after that hands each
 * frame to CallOnDataReceived.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Text;

namespace Ozeki {
    public class OzProtocolLego : OzP
    {

        public static byte[] BRICK_PORTLIST = { 0x00, 0x01, 0x02, 0x03, 0x10, 0x11, 0x12, 0x13 };

        public static byte[] LCD_PREFIX = { 0x97, 0x96 };
        public static byte[] SENSORSDATA_PREFIX = { 0x99, 0x88 };
        public static byte[] INPUTDEVICE_TYPEMODE = { 0x99, 0x05 };
        public static byte[] INPUTDEVICE_READYPCT = { 0x99, 0x1B };
        public static byte[] INPUTDEVICE_READYRAW = { 0x99, 0x1C };
        public static byte[] INPUTDEVICE_READYSI = { 0x99, 0x1D };
        
        public static byte[] COUNT_PREFIX = { 0x2A, 0x00 };
        /// <summary>
        /// Reply prefix that OzC_LegoDev_Brick passes with its name request and then matches
        /// against the first two bytes of a reply.
        /// </summary>
        public static byte[] BRICKNAME_PREFIX = { 0xAA, 0xBB };
        public static byte[] RUNEV3FILE_PREFIX = { 0xCD, 0xCD };
        /// <summary>
        /// OzC_LegoDev_Battery and OzC_LegoDev_Brick put this before their request bytes.
        /// </summary>
        public static byte[] DIRECT_COMMAND_REPLY_PREFIX1 = { 0x00, 0x01, 0x00 };
        public static byte[] DIRECT_COMMAND_REPLY_PREFIX2 = { 0x00, 0x00, 0x00 };
        public static byte[] DIRECT_COMMAND_REPLY_PREFIX3 = { 0x00, 0x0B, 0x00 };
        public static byte[] DIRECT_COMMAND_REPLY_PREFIX4 = { 0x00, 0x20, 0x00 };
        public static byte[] DIRECT_COMMAND_REPLY_PREFIX5 = { 0x00, 0x0A, 0x00 };

        public static byte[] DIRECT_COMMAND_COMSETANDSETBRICKNAME = { 0xD4, 0x08 };

        public static byte[] UIDRAWUPDATE = { 0x84, 0x00 };
        public static byte[] UIDRAWCLEAN = { 0x84, 0x01 };
        public static byte[] UIDRAWPIXEL = { 0x84, 0x02 };
        public static byte[] UIDRAWLINE = { 0x84, 0x03 };
        public static byte[] UIDRAWCIRCLE = { 0x84, 0x04 };
        public static byte[] UIDRAWTEXT = { 0x84, 0x05 };
        public static byte[] UIDRAWFILLRECT = { 0x84, 0x09 };
        public static byte[] UIDRAWRECT = { 0x84, 0x0A };
        public static byte[] UIDRAWINVERSERECT = { 0x84, 0x10 };
        public static byte[] UIDRAWSELECTFONT = { 0x84, 0x11 };
        public static byte[] UIDRAWTOPLINE = { 0x84, 0x12 };
        public static byte[] UIDRAWFILLWINDOW = { 0x84, 0x13 };
        public static byte[] UIDRAWDOTLINE = { 0x84, 0x15 };
        public static byte[] UIDRAWFILLCIRCLE = { 0x84, 0x18 };
        public static byte[] UIDRAWBMPFILE = { 0x84, 0x1c };
        /// <summary>
        /// Used by OzC_LegoDev_Brick as the first two bytes of each button request.
        /// </summary>
        public static byte[] UIBUTTONPRESSED = { 0x83, 0x09 };
        public static byte[] PLAYTONE = { 0x94, 0x01 };
        public static byte[] UIWRITE = { 0x82 };
        public static byte[] LED = { 0x1B };

        /// <summary>
        /// Holds received bytes across calls until a whole frame is present; a partial frame stays
        /// here until the next chunk arrives.
        /// </summary>
        private OzByteSegmentList inputBuffer = new OzByteSegmentList();
        /// <summary>
        /// Text that filterAcceptMessage removes from incoming data before framing.
        /// </summary>
        private const string acceptMessage = "Accept:EV340\r\n\r\n";

        //Messages
        //Direct command reply types
        public const byte MOTORREAD_PREFIX = 0xEC;
        public const byte MOTORSET_PREFIX = 0xED;

        public const byte SENSORDETECT_PREFIX = 0x98;
        public const byte SENSORDATA_PREFIX = 0x99;

        /// <summary>
        /// Used by OzC_LegoDev_Brick both as the first byte of a button reply prefix and as the
        /// only prefix its IsMySensorData claims.
        /// </summary>
        public const byte BUTTONREAD_PREFIX = 0xEF;

        //File system
        public const byte FILESYSTEM_PREFIX = 0xFF;
        public const byte FS_DIR_BEGINREAD_PREFIX = 0x01;
        public const byte FS_DIR_CONTIREAD_PREFIX = 0x02;
        public const byte FS_FILE_BEGINDOWN_PREFIX = 0x03;
        public const byte FS_FILE_CONTIDOWN_PREFIX = 0x04;
        public const byte FS_FILE_BEGINUP_PREFIX = 0x05;
        public const byte FS_FILE_CONTIUP_PREFIX = 0x06;
        public const byte FS_DIR_DELETE_PREFIX = 0x07;
        public const byte FS_DIR_CREATEDIR_PREFIX = 0x08;

        //System commands reply types
        public const byte SYSTEM_COMMAND_REPLY_PREFIX = 0x01;

        //direct commands prefix
        public const string DIRECT_COMMAND_REPLY_SENSOR_PREFIX = "000400";
        public const string DIRECT_COMMAND_REPLY_ALL_TYPES_PREFIX = "001000";

        //motor (Output) commands
        public const string SET_MOTOR_SPEED = "A400";
        public const string SET_MOTOR_STOP = "A300";
        public const string SET_MOTOR_START = "A600";
        public const string SET_MOTOR_STEP_SPEED = "AC00";

        public const string NOOP = "0201";

        //input commands
        public const string INPUT_DEVICE_READY_SI = "991D";
        public const string INPUT_DEVICE_GET_TYPE_MODE = "9905";

        public const string READ_SENSOR = "9A00";

        //ui
        public const byte UIREAD = 0x81;

        public const byte UIREAD_BATTERY = 0x12;

        //uidraw
        public const string UIDRAW = "84";
        //uidraw subcmds
        public const string UIDRAW_FILLWINDOW = "13";
        public const string UIDRAW_PICTURE = "07";
        public const string UIDRAW_BMPFILE = "1C";
        public const string UIDRAW_UPDATE = "00";

        public const string UIWRITE_INIT_RUN = "19";

        public const int SYSTEM_REPLY_ERROR = 0x05;

        public const string mode0 = "00";//touch, brick buttons

        //sensor port
        public const string TOUCH_SENSOR = "10";
        public const string COLOR_SENSOR = "1D";
        public const string ULTRASONIC_SENSOR = "1E";

        //sensor modes
        //ultrasonic
        public const string ULTRSONIC_CM = "00";
        public const string ULTRSONIC_INCH = "01";
        public const string ULTRSONIC_LISTEN = "02";
        public const string ULTRSONIC_SI_CM = "03";
        public const string ULTRSONIC_SI_INCH = "04";
        public const string ULTRSONIC_DC_CM = "05";
        public const string ULTRSONIC_DC_INCH = "06";

        //motor
        public const string READ_MOTOR_POSITION = "01";
        public const string READ_MOTOR_SPEED = "02";

        //gyro
        public const string GYRO_SENSOR = "20";
        public const string GYRO_ANGLE = "00";
        public const string GYRO_RATE = "01";
        public const string GYRO_FAST = "02";
        public const string GYRO_RATE_AND_ANGLE = "03";
        public const string GYRO_CALIBRATION = "04";

        //infrared
        public const string IR_SENSOR = "21";
        public const string IR_PROX = "00";
        public const string IR_SEEKER = "01";
        public const string IR_REMOTE = "02";
        public const string IR_REMOTE_ADVANCE = "03";
        public const string IR_CALIBRATION = "05";

        //color sensor modes
        public const string REFLECTED_INTENSITY = "00";
        public const string AMBIENT_INTENSITY = "01";
        public const string COLOR_VALUE = "02";
        public const string COLOR_RAW_RGB = "04";

        public const string READ_FROM_MOTOR = "FOOBAR";

        //drive extension
        public const string DRIVE_QUERY = "DRIVE_QUERY";
        public const string DRIVE_QUERY_DURATION = "DRIVE_QUERY_DURATION";

        //tone
        public const string TONE_QUERY = "TONE_QUERY";

        //uidraw
        public const string UIDRAW_QUERY = "UIDRAW_QUERY";

        public const string SYSTEM_COMMAND = "SYSTEM_COMMAND";

        public const byte BEGIN_DOWNLOAD = 0x92;
        public const byte CONTINUE_DOWNLOAD = 0x93;
        public const byte BEGIN_UPLOAD = 0x94;
        public const byte CONTINUE_UPLOAD = 0x95;

        //syscommand
        public const byte BEGIN_GETFILE = 0x96;
        public const byte CONTINUE_GETFILE = 0x97;
        public const byte CLOSE_FILEHANDLE = 0x98;
        public const byte LIST_FILES = 0x99;
        public const byte CONTINUE_LIST_FILES = 0x9A;
        public const byte CREATE_DIR = 0x9B;
        public const byte DELETE_FILE = 0x9C;
        public const byte LIST_OPEN_HANDLES = 0x9D;
        public const byte WRITEMAILBOX = 0x9E;
        public const byte BLUETOOTHPIN = 0x9F;
        public const byte ENTERFWUPDATE = 0xA0;


        public OzProtocolLego() : base("P:Lego") {
        }

        /// <summary>
        /// Includes the configuration name in the display name.
        /// </summary>
        public OzProtocolLego(OzConf_P conf) : base(conf, "P:Lego (" + conf.Name + ")") {
        }

        public override string ToString()
        {
            return "Lego serial";
        }
        
        /// <summary>
        /// The header form starts with 0x84 and encodes ASCII, so characters outside ASCII cannot
        /// keep their value; the plain form uses UTF-8. Both end with a zero byte, so "EV3" in
        /// header form becomes 84 45 56 33 00.
        /// </summary>
        public static byte[] getPackedOutputHexString(string s, bool isheader) {
            if(isheader) {
                return CyneTraStrings.ConcatByteArrays(new byte[][] {
                    new byte[] { 0x84 },
                    Encoding.ASCII.GetBytes(s),
                    new byte[] { 0x00 }
                });
            }

            return CyneTraStrings.ConcatByteArrays(new byte[][] { Encoding.UTF8.GetBytes(s), new byte[] { 0x00 } });
        }


        /// <summary>
        /// Each character from 1 to 255 becomes its own byte and any other, including zero, becomes
        /// 1, so a zero appears only as the added terminator; "Aé€" gives 41 E9 01 00.
        /// </summary>
        public static byte[] getPackedOutputHexString(string s)
        {
            List<byte> bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++) {
                int k = s[i];
                if (k > 0 && k <= 0xFF) {
                    bytes.Add((byte)k);
                } else {
                    bytes.Add(1);
                }
            }
            bytes.Add(0x00);
            return CyneTraStrings.ConcatByteArrays(new byte[][] {
                bytes.ToArray()
            });
        }

        /// <summary>
        /// The lead byte is the one GlobalVar uses for its two-byte form, but here it is used for
        /// every index, including those under 32.
        /// </summary>
        public static byte[] getPackedOutputHexString(byte index) {
            return new byte[] { 0xE1, index };
        }

        /// <summary>
        /// Reverses the byte order from OzIntToHexBytes; the other helpers treat its last byte,
        /// hex[3], as the lowest, so after reversing the lowest byte comes first.
        /// </summary>
        public static byte[] getPackedOutputHexString(uint length) {
            byte[] databytes = CyneTraStrings.OzIntToHexBytes(length);
            Array.Reverse(databytes);
            return databytes;
        }

        /// <summary>
        /// lc picks the width. For lc 0 only the low six bits are kept, so 70 (0x46) becomes 0x06.
        /// lc 1 to 3 put 0x81, 0x82 or 0x83 before one, two or four bytes, lowest first, and drop
        /// the higher bytes. Any other lc gives a single zero byte.
        /// </summary>
        public static byte[] getPackedOutputHexString(int num, int lc) {
            byte[] hex = CyneTraStrings.OzIntToHexBytes(num);
            switch(lc) {
                case 0:
                    hex[3] &= 0x3F; //mask 00111111b
                    return new byte[] { hex[3] }; //return only one byte
                case 1: return new byte[] { 0x81, hex[3] }; //return only two bytes
                case 2: return new byte[] { 0x82, hex[3], hex[2] }; //return three bytes
                case 3: return new byte[] { 0x83, hex[3], hex[2], hex[1], hex[0] }; //return five bytes
                default: return new byte[1]; //return one null byte
            }

        }

        /// <summary>
        /// Negative values give null. Values under 32 fit in one byte with 0x60 set, so 0 gives 60
        /// and 5 gives 65; 40 gives E1 28, 300 gives E2 2C 01, and larger values use four bytes
        /// after 0xE3, lowest first.
        /// </summary>
        public static byte[] GlobalVar(int value) {
            if(value < 0) return null;
            byte[] hex = CyneTraStrings.OzIntToHexBytes(value);
            if(value < 32) {//one byte
                return new byte[] { (byte)(0x60 | hex[3]) }; //110 xxxxx
            } else if(value < 0x100) {//two bytes 255 byte
                return new byte[] { 0xE1, hex[3] }; //225
            } else if(value < 0x10000) { //three bytes
                return new byte[] { 0xE2, hex[3], hex[2] };
            } else {
                return new byte[] { 0xE3, hex[3], hex[2], hex[1], hex[0] };
            }
        }

        /// <summary>
        /// Chooses the shortest form. -32 to -1 become one byte holding value plus 64 in the low
        /// six bits, so -5 gives 3B. 0 to 31 stay one byte, so 13 gives 0D. Values up to ±127 use
        /// 81 and one byte, so 127 gives 81 7F. Values up to ±32767 use 82 and two bytes, lowest
        /// first. Anything else uses 83 and four bytes.
        /// </summary>
        public static byte[] Const(int value) {
            byte[] hex;
            hex = CyneTraStrings.OzIntToHexBytes(value);
            if(value >= -32 && value < 0) {
                byte mask = (byte)((0x3F & (value + 0x40))); //value + 64
                return new byte[] { mask };
            } else if (value >= 0 && value < 32) {
                return new byte[] { hex[3] };
            } else if (value >= -127 && value <= 127) {//one byte
                return new byte[] { 0x81, hex[3] };
            } else if (value >= -32767 && value <= 32767) {//two bytes
                return new byte[] { 0x82, hex[3], hex[2] };
            } else {//four bytes
                return new byte[] { 0x83, hex[3], hex[2], hex[1], hex[0] };
            }
        }

        /// <summary>
        /// The accept text is searched for anywhere in the string, but removal always drops as many
        /// leading bytes as the text has; a chunk that is exactly the text becomes an empty PDU.
        /// The data must be an OzPDUString.
        /// </summary>
        private void filterAcceptMessage(ref object data) {
            OzPDUString pdu = data as OzPDUString;

            if(!pdu.Str.Contains(acceptMessage)) {
                return;
            }

            byte[] acceptBytes = Encoding.UTF8.GetBytes(acceptMessage);

            if(pdu.Bytes.Length == acceptBytes.Length) {
                data = new OzPDUString();
            } else {
                int newLength = pdu.Bytes.Length - acceptBytes.Length;
                byte[]pduBytes = new byte[newLength];

                Buffer.BlockCopy(pdu.Bytes, acceptBytes.Length, pduBytes, 0, newLength);
                data = new OzPDUString(pduBytes);
            }         
        }

        protected override PDUReceivedResultType ProcessDataReceivedFromLayerBelow(ref object data) {
            filterAcceptMessage(ref data);            

            inputBuffer.segments.Add(((OzPDU)data).Bytes);
            byte[] bytes = inputBuffer.bytes;

            // Fewer than four buffered bytes are left for the next call.
            while (bytes.Length >= 4)
            {
                // The two-byte length comes low byte first and does not count itself, so 05 00
                // followed by five bytes makes a 7-byte frame whose last five bytes become the
                // PDU.
                int length = (bytes[1] << 8) + (bytes[0]) + 2;
                if (bytes.Length >= length)
                {

                    byte[] pdubytes = new byte[length - 2];
                    Buffer.BlockCopy(bytes, 2, pdubytes, 0, length - 2);
                    pduReceived(new OzPDU(pdubytes));

                    // The buffer is rebuilt from only the bytes after the frame, so several frames
                    // in one chunk are handled in turn.
                    inputBuffer.segments.Clear();
                    byte[] restbytes = new byte[bytes.Length - length];
                    if (restbytes.Length > 0)
                    {
                        Buffer.BlockCopy(bytes, length, restbytes, 0, restbytes.Length);
                        inputBuffer.segments.Add(restbytes);
                    }
                    bytes = inputBuffer.bytes;
                }
                else
                {
                    // An incomplete frame ends the loop with all its bytes still in inputBuffer.
                    bytes = new byte[0];
                }
            }

            return PDUReceivedResultType.DoNothing;
        }

        /// <summary>
        /// Before the connection is up, only a reply starting 2A 00 02 is acted on; its first two
        /// bytes match the COUNT_PREFIX sent by PerformConnect. That reply sets the state to
        /// Connected after a 300 ms pause, and every other frame is dropped.
        /// </summary>
        private void pduReceived(OzPDU pdu) {
            if( ConnectionState == OzConnectionState.Connected) {
                CallOnDataReceived(pdu);
            } else {


                //connection init reply
                if(pdu.Bytes[0] == 0x2A && pdu.Bytes[1] == 0x00 && pdu.Bytes[2] == 0x02) {
                    Thread.Sleep(300);
                    SetConnectionState(OzConnectionState.Connected);
                }
            }
        }

        /// <summary>
        /// Sends COUNT_PREFIX followed by 00 00 00 01 after a 500 ms pause and reports Connecting;
        /// the switch to Connected happens later in pduReceived.
        /// </summary>
        protected override OzConnectionState PerformConnect() {

            byte[] bytes = {0x00, 0x00, 0x00, 0x01 };
            OzPDU pdu = new OzPDU(CyneTraStrings.ConcatByteArrays(new byte[][] { COUNT_PREFIX, bytes }));
            Thread.Sleep(500);

            string str;
            PerformSendData(pdu, out str);

            return OzConnectionState.Connecting;
        }

        /// <summary>
        /// Each PDU sent through here, including the connect command, gets its length header; the
        /// result is success whatever the layer below returns in its out message.
        /// </summary>
        protected override OzProcResult PerformSendData(object data, out string transferReferenceIDorErrorMessage) {

            OzPDU dat = addLength(data as OzPDU);

            SendDataToLayerBelow(dat, out transferReferenceIDorErrorMessage);

            return OzProcResult.Successful;
        }

        /// <summary>
        /// Only the two lowest bytes of the length are sent, lowest first, matching how
        /// ProcessDataReceivedFromLayerBelow reads the header; a 300-byte PDU gets 2C 01.
        /// </summary>
        private OzPDU addLength(OzPDU pdu) {
            byte[] databytes = pdu.Bytes;
            byte[] lengthbytes = CyneTraStrings.OzIntToHexBytes(databytes.Length);
            byte[] reversedlengthbytes = {lengthbytes[3], lengthbytes[2]};
            return new OzPDU(CyneTraStrings.ConcatByteArrays(new byte[][] { reversedlengthbytes, databytes }));
        }

        /// <summary>
        /// A failed submit also drops the connection.
        /// </summary>
        public override void CallOnSubmitFailed(object pdu, string errorMessage) {
            base.CallOnSubmitFailed(pdu, errorMessage);
            Disconnect("Submit failed", true);
        }

        /// <summary>
        /// Success reports are passed on only while connected, so the connect command's send is not
        /// reported.
        /// </summary>
        public override void CallOnSubmitSuccessful(object pdu, string transferReferneceID) {
            if (ConnectionState == OzConnectionState.Connected) {
                base.CallOnSubmitSuccessful(pdu, transferReferneceID);
            }
        }
    }
}
