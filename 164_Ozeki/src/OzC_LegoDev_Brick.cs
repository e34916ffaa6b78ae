/*
 * Models the EV3 brick itself as a device that reads its name and its six buttons and can rename
 * it. Text commands arriving through In are matched in a fixed order, and each request goes out
 * through SendLegoData with a reply prefix. OnDataReceived then routes replies by their first
 * bytes to the name, single-button or all-buttons handlers. Two pieces of state link requests to
 * replies: _readers keeps the read tasks waiting on each button, answered and cleared by that
 * button's next reading, and _previousSIValues keeps the last state per button. Both are created
 * in PerformInitLoadedOrCreated3, which must run before messages or data arrive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ozeki
{
    [OzA_NiceTypeName("Brick")]
    [OzA_Icon("EV3_Brick_TypeIcon.svg", Mini16x16 = "EV3_Brick.svg")]
    [OzA_FormHeader(DescriptionLabel = "Configure your Lego Brick.")]
    [OzA_Description("")]
    [DataContract(Name = "OzC_LegoDev_Brick", Namespace = "Ozeki")]
    public class OzC_LegoDev_Brick : OzC_LegoSensor
    {
        public const string BRICKADDRESS = "LEGO__BRICK";

        /// <summary>
        /// Cast&lt;byte&gt; unboxes each enum value, which requires the enum's underlying type to
        /// be byte; button values are later used minus one as indexes into six-slot arrays.
        /// </summary>
        private static readonly byte[] _buttonList = Enum.GetValues(typeof(OzBrickButton)).Cast<byte>().ToArray();

        /// <summary>
        /// Last seen state per button, at index button value minus one; float.MaxValue marks a
        /// button not read yet, so its first reading is always announced.
        /// </summary>
        private float[] _previousSIValues;
        /// <summary>
        /// Read tasks waiting for the next reply from each button; each list is also the lock
        /// object guarding its own entries.
        /// </summary>
        private Dictionary<OzBrickButton, List<OzMessageDeliveryTask>> _readers;
        private static char[] _messageSeparator = new char[] { ' ' };

        public event EventHandler<OzEventArgs<string>> OnBrickNameReceived;

        public override string Address
        {
            get
            {
                return BRICKADDRESS;
            }
        }

        public new string BrickPort
        {
            get
            {
                return base.BrickPort;
            }
        }

        public override string GetSensorMode()
        {
            return "Brick";
        }

        /// <summary>
        /// Asking for the name right after connecting makes processName send it out as a message,
        /// because no ReadName call is pending.
        /// </summary>
        protected override void AfterCallOnConnected()
        {
            base.AfterCallOnConnected();
            requestBrickName();
        }

        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {      
            if (createAction == OzCreateAction.Created)
            {
                ConfigOfCLegoSensor.Port = OzLegoSensorInputPort.None;
            }
            
            // Reset on every load or create, so the first reading after initialisation is always
            // sent.
            _previousSIValues = new float[] { float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue, float.MaxValue };

            _readers = new Dictionary<OzBrickButton, List<OzMessageDeliveryTask>>() {
                {OzBrickButton.Up, new List<OzMessageDeliveryTask>()},
                {OzBrickButton.Enter, new List<OzMessageDeliveryTask>()},
                {OzBrickButton.Down, new List<OzMessageDeliveryTask>()},
                {OzBrickButton.Right, new List<OzMessageDeliveryTask>()},
                {OzBrickButton.Left, new List<OzMessageDeliveryTask>()},
                {OzBrickButton.Back, new List<OzMessageDeliveryTask>()}
            };
            ResponseSize = 6;
            PerformInitLoadedOrCreated4(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {

        }

        /// <summary>
        /// Handlers run in order and the first to return Success wins; a bare "read" is left
        /// unprocessed, and anything no handler takes falls through to base.In.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            if (task.Message.IsSystemMessage())
            {
                return OzProcResult.NOPROCESS;
            }

            string message = task.Message.Text.Trim();

            if (message.ToLowerInvariant() == "read")
            {
                return OzProcResult.NOPROCESS;
            }

            if (this.handleGetNameMessage(message) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }

            if (this.handleRenameMessage(message) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }

            if (this.handleRead(task, message) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }

            if (OzMH_Help.In(this, message, task.Message) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }

            if (OzMH_SystemMessages.In(this, message, task.Message) == OzProcResult.Success)
            {
                return OzProcResult.Success;
            }

            return base.In(task);
        }

        /// <summary>
        /// Matches when "rename" occurs anywhere in the lower-cased text, then always cuts off the
        /// first six characters as the command word, so "rename EV3" gives the name "EV3". Because
        /// this runs before handleRead, any message containing "rename" is taken as a rename. The
        /// name is sent in header form (0x84, ASCII bytes, a zero) after the rename command bytes,
        /// with no reply prefix, so no answer is routed back.
        /// </summary>
        private OzProcResult handleRenameMessage(string message)
        {
            string prefix = @"rename";
            int prefixpos = message.ToLowerInvariant().IndexOf(prefix);
            if (prefixpos == -1)
            {
                return OzProcResult.NOPROCESS;
            }

            string name = message.Substring(prefix.Length).Trim();

            byte[] getNamePDU = CyneTraStrings.ConcatByteArrays(new byte[][] {
                OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX2,
                OzProtocolLego.DIRECT_COMMAND_COMSETANDSETBRICKNAME,
                OzProtocolLego.getPackedOutputHexString(name, true)
            });

            SendLegoData(getNamePDU, null);
            return OzProcResult.Success;
            
        }

        public override string GetHelpMsg()
        {
            StringBuilder builder = new StringBuilder();
            builder.AppendLine("Available commands:");
            builder.AppendLine("----------------------------");
            builder.AppendLine("help");
            builder.AppendLine("subscribe");
            builder.AppendLine("unsubscribe");
            builder.AppendLine("subscribers");
            builder.AppendLine("***************************************");
            builder.AppendLine("   Lego brick");
            builder.AppendLine("***************************************");
            builder.AppendLine("rename EV3 - Setting brickname");
            builder.AppendLine("read name - Get brickname");
            builder.AppendLine("read button all|up|enter|down|right|lefť|back - Get brick button status");
            
             return builder.ToString();
        }

        private OzProcResult handleRead(OzMessageDeliveryTask task, string message)
        {
            // Runs of whitespace collapse to one space, so "read   button  up" still matches; the
            // "read button" test itself is case-sensitive, while the button word is lower-cased
            // below.
            message = Regex.Replace(message, @"\s+", " ");
            if (!message.StartsWith("read button"))
            {
                return OzProcResult.NOPROCESS;
            }

            string[] parameters;
            if (!this.hasParameter(message, out parameters))
            {
                // With no third word, "read button" defaults to all buttons.
                parameters = new string[] { "read", "button", "all" };
            }
            if (parameters[0].ToLowerInvariant() != "read")
            {
                return OzProcResult.NOPROCESS;
            }
            if (parameters.Length < 3)
            {
                return OzProcResult.NOPROCESS;
            }

            string command = parameters[2].ToLowerInvariant();

            switch (command)
            {
                case "all":
                    // Each button is requested separately and the task is queued for every one, so
                    // the sender gets one reply per button.
                    foreach (byte b in _buttonList)
                    {
                        ReadButton((OzBrickButton)b, task);
                    }
                    break;
                case "up":
                    ReadButton(OzBrickButton.Up, task);
                    break;
                case "enter":
                    ReadButton(OzBrickButton.Enter, task);
                    break;
                case "down":
                    ReadButton(OzBrickButton.Down, task);
                    break;
                case "right":
                    ReadButton(OzBrickButton.Right, task);
                    break;
                case "left":
                    ReadButton(OzBrickButton.Left, task);
                    break;
                case "back":
                    ReadButton(OzBrickButton.Back, task);
                    break;
                default:
                    return OzProcResult.NOPROCESS;
            }
            return OzProcResult.Success;
        }

        /// <summary>
        /// The task is queued before the request is sent, so a fast reply still finds it; the reply
        /// prefix carries the button value so receiveButton can tell which button answered.
        /// </summary>
        private void ReadButton(OzBrickButton button, OzMessageDeliveryTask task)
        {
            lock (_readers[button])
            {
                _readers[button].Add(task);
            }
            byte[] pdu = GetSensorData((byte)button, 0);
            SendLegoData(pdu, new byte[] { OzProtocolLego.BUTTONREAD_PREFIX, (byte)button });
        }

        private bool hasParameter(string message, out string[] parameters)
        {
            // True only when there are at least three words, such as "read button up".
            parameters = message.Split(_messageSeparator, StringSplitOptions.RemoveEmptyEntries);
            return (parameters.Length > 2);
        }

        private OzProcResult handleGetNameMessage(string message)
        {
            // An exact, case-sensitive match; other spellings fall through to the later handlers.
            if (message != "read name")
            {
                return OzProcResult.NOPROCESS;
            }
            this.requestBrickName();
            return OzProcResult.Success;
        }

        private void requestBrickName()
        {
            byte[] getNamePDU = getBrickNamePDU();
            SendLegoData(getNamePDU, OzProtocolLego.BRICKNAME_PREFIX);
        }

        /// <summary>
        /// The four fixed leading bytes are followed by Const(13) = 0D, Const(127) = 81 7F and
        /// GlobalVar(0) = 60.
        /// </summary>
        private byte[] getBrickNamePDU()
        {
            return CyneTraStrings.ConcatByteArrays(new byte[][] {
            new byte[] { 0x00, 0x80, 0x00, 0xD3 },
            OzProtocolLego.Const(13),
            OzProtocolLego.Const(127),
            OzProtocolLego.GlobalVar(0)
            });
        }

        private string devicename;
        private bool waitingForDeviceName;
        private ManualResetEvent waitingForDeviceNameEvent;

        /// <summary>
        /// Sets the flag so that the next name reply signals waitingForDeviceNameEvent instead of
        /// being sent out as a message; a new event replaces the old one on each call.
        /// </summary>
        public void ReadName()
        {
            waitingForDeviceNameEvent = new ManualResetEvent(false);
            waitingForDeviceName = true;
            requestBrickName();
        }

        /// <summary>
        /// OnDataReceived has already checked that at least three bytes are present.
        /// </summary>
        private bool receiveBrickName(byte[] bytes)
        {
            if (bytes[0] == OzProtocolLego.BRICKNAME_PREFIX[0] &&
                bytes[1] == OzProtocolLego.BRICKNAME_PREFIX[1])
            {
                devicename = decodeName(bytes);
                processName();
                return true;
            }

            return false;
        }

        /// <summary>
        /// OnBrickNameReceived is raised for every name; the name goes out as a message only when
        /// no ReadName call is waiting.
        /// </summary>
        private void processName()
        {
            callOnBrickNameReceived(devicename);
            if (waitingForDeviceName)
            {
                waitingForDeviceName = false;

                if (waitingForDeviceNameEvent != null)
                {
                    waitingForDeviceNameEvent.Set();
                }
            }
            else
            {
                SendName();
            }
        }

        private void callOnBrickNameReceived(string brickName)
        {
            OnBrickNameReceived.Raise(this, new OzEventArgs<string>(brickName), null);
        }

        private void SendName()
        {
            OzMessage msg = new OzMessage(ID, ID, "", "", devicename);
            base.Msg.Out(msg);
        }

        /// <summary>
        /// Skips the three header bytes and reads single-byte characters up to the first zero, so
        /// trailing bytes 45 56 33 00 give "EV3"; with no zero byte the result stays "?".
        /// </summary>
        private string decodeName(byte[] bytes)
        {
            string retVal = "?";
            byte[] subbytes = CyneTraStrings.GetByteArraySubstring(bytes, 3, bytes.Length - 3);
            for (int i = 0; i < subbytes.Length; i++)
            {
                if (subbytes[i] == 0)
                {
                    char[] chars = new char[i];
                    for (int j = 0; j < i; j++)
                    {
                        chars[j] = (char)subbytes[j];
                    }
                    retVal = new string(chars);
                    break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// A single-button reply holds the button value at index 1, placed there by the reply
        /// prefix from ReadButton, and its state at index 3.
        /// </summary>
        private bool receiveButton(byte[] bytes)
        {
            if (bytes[0] == OzProtocolLego.BUTTONREAD_PREFIX)
            {
                GetButton(bytes[1], bytes[3]);
                return true;
            }
            return false;

        }

        /// <summary>
        /// Only a 9-byte reply is used: three header bytes, then one state byte per button in the
        /// slots set by getBrickButtonData, read at button value minus one.
        /// </summary>
        private void GetButtons(byte[] bytes)
        {
            if (bytes.Length != 9)
            {
                return;
            }
            byte[] buttonStatus = CyneTraStrings.GetByteArraySubstring(bytes, 3, bytes.Length - 3);
            foreach (byte item in _buttonList)
            {
                OzBrickButton button = (OzBrickButton)item;
                int i = item - 1;
                string msg = button + (buttonStatus[i] == 0 ? " off" : " on");
                buttonMessagePolling(button, ref _previousSIValues[i], buttonStatus[i], msg, string.Empty);
            }
        }

        private void GetButton(byte item, byte value)
        {
            OzBrickButton button = (OzBrickButton)item;
            // Produces text such as "Up on" or "Down off", with any nonzero state counting as on;
            // SendMessageWihtLegoSensorTags relies on this two-word form.
            string msg = button + (value == 0 ? " off" : " on");
            buttonMessagePolling(button, ref _previousSIValues[item - 1], value, msg, string.Empty);
        }

        /// <summary>
        /// Pending read commands are answered on every reading, whatever filtering follows. A
        /// button's first reading is always sent. Later readings are dropped when unchanged unless
        /// MessageOnEveryRead is set. Otherwise the every-poll, above and below checks are tried in
        /// turn, and the significant-change check runs only when none returns true. The stored
        /// state and _previousMsg are updated last.
        /// </summary>
        private void buttonMessagePolling(OzBrickButton button, ref float previousSIValue, float siValue, string msg, string mode)
        {
            sendReplyToReadCommand(button, msg);
            if (previousSIValue == float.MaxValue)
            {
                previousSIValue = siValue;
                _previousMsg = msg;
                SendMessageWihtLegoSensorTags(msg, mode);
                return;
            }
            if (!MessageOnEveryRead && previousSIValue == siValue)
            {
                return;
            }
            if (!messageOnEveryPoll(msg, mode) && !messageIfAbove(previousSIValue, siValue, msg, mode) &&
                !messageIfBelow(previousSIValue, siValue, msg, mode))
            {
                messageIfSignificantChange(previousSIValue, siValue, msg, mode);
            }
            previousSIValue = siValue;
            _previousMsg = msg;

        }


        /// <summary>
        /// Replies under three bytes are refused. Name replies are checked first, then
        /// single-button replies; any other reply goes to GetButtons, which ignores it unless it is
        /// 9 bytes long, and is still reported as handled.
        /// </summary>
        protected override bool OnDataReceived(byte[] bytes)
        {
            if (bytes == null || bytes.Length < 3)
            {
                return false;
            }
            if (receiveBrickName(bytes))
            {
                return true;
            }

            if (receiveButton(bytes))
            {
                return true;
            }

            GetButtons(bytes);
            return true;
        }

        protected override bool IsMySensorData(byte prefix)
        {
            return prefix == OzProtocolLego.BUTTONREAD_PREFIX;
        }

        /// <summary>
        /// Every queued task gets the same text, and the list is emptied so each task is answered
        /// once.
        /// </summary>
        private void sendReplyToReadCommand(OzBrickButton button, string msg)
        {
            lock (_readers[button])
            {
                foreach (OzMessageDeliveryTask task in _readers[button])
                {
                    this.Msg.Reply(task.Message, msg);
                }
                _readers[button].Clear();
            }
        }

        protected override void SendMessageWihtLegoSensorTags(string messageText, string mode)
        {
            // Split with no arguments splits on whitespace, so "Up on" gives mode BUTTON_Up and
            // value on; text that is not exactly two words is dropped.
            string[] parts = messageText.Split();
            if (parts.Length != 2)
            {
                return;
            }
            OzMessage msg = new OzMessage(ID, ID, "", "", messageText);
            msg.Tags.AddTag("LegoSensor", "");
            msg.Tags.AddTag("LegoSensorMode", "BUTTON_" + parts[0]);
            msg.Tags.AddTag("LegoSensorValue", parts[1]);
            msg.Tags.AddTag("BULK");
            Msg.Out(msg);
        }

        public override byte[] GetSensorData(byte index = 0)
        {
            return getBrickButtonData(index);
        }

        protected override byte[] GetSensorData(byte button, byte index)
        {
            byte[] buttonPart = brickButton(button, index);

            return CyneTraStrings.ConcatByteArrays(new byte[][] {
                OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1,
                buttonPart
            });
        }

        /// <summary>
        /// Concatenates one 6-byte request per button and raises index for each, so six buttons
        /// starting at index 0 give 36 bytes writing to slots 0 to 5.
        /// </summary>
        private byte[] getBrickButtonData(byte index)
        {
            byte[] bigbytes = new byte[0];

            foreach (byte item in _buttonList)
            {
                byte[] smallbytes = brickButton(item, index++);
                bigbytes = CyneTraStrings.ConcatByteArrays(new byte[][] { bigbytes, smallbytes });
            }
            return bigbytes;
        }

        private byte[] brickButton(byte item, byte index)
        {
            // 0x81 followed by the button value is the form getPackedOutputHexString(num, 1)
            // builds, and 0xE1 followed by the index is the form of
            // getPackedOutputHexString(byte).
            return new byte[] { OzProtocolLego.UIBUTTONPRESSED[0], OzProtocolLego.UIBUTTONPRESSED[1], 0x81, item, 0xE1, index };
        }
    }




}
