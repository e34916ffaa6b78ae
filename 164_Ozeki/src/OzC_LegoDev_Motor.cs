/*
 * Drives up to four Lego motors, lettered A to D, from text messages and turns the brick's
 * position replies back into messages. In offers each message to a chain of handlers and stops at
 * the first one that accepts it. The chain runs from system, help and switch handlers to speed,
 * read, brake/release, start/stop, set, bare-number and per-motor parsers. Commands become
 * direct-command byte frames sent through SendLegoData, while read and set queries carry the
 * prefix 0xEC or 0xED. In OnDataReceived, a 0xED reply completes a set by turning the motor the
 * shortest way to its stored target. Other replies answer waiting readers and feed the
 * change-based polling. PerformInitLoadedOrCreated3 must run before any message, because it
 * creates Readers, the previous-value array and the default speed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// This device is capable of controlling up to 4 lego motors at the same time. 
    /// Messages sent to this device need to follow a strict format. 
    /// It is able to process multiple commands in the same message. 
    /// </summary>
    [OzA_NiceTypeName("Motor"),
        OzA_Icon("EV3_Servo_TypeIcon.svg", Mini16x16="EV3_Servo.svg"),
        OzA_FormHeader(DescriptionLabel="Configure your Lego Motor."),
        OzA_Description("Using this device you can control all your motors connected to the Lego brick."),
        DataContract(Namespace="Ozeki", Name = "OzC_LegoDev_Motor")]
    public class OzC_LegoDev_Motor : OzC_LegoSensor, IOzLegoMotorController, IOzMH_SwitchControllerLazy
    {
        #region Constants

        /// <summary>
        /// The same literal is returned by the Address override further down.
        /// </summary>
        public const string MOTORSADDRESS = "LEGO__MOTORS";
        /// <summary>
        /// Opcode bytes that start the output command frames built in StartMotor,
        /// StartMotorWithAngle and StopMotor.
        /// </summary>
        private const byte OUTPUT_SPEED = 0xA5;
        private const byte OUTPUT_START = 0xA6;
        private const byte OUTPUT_STOP = 0xA3;
        private const byte OUTPUT_STEP_SPEED = 0xAE;

        #endregion

        #region Variables

        /// <summary>
        /// Commands are tokenised on single spaces, and empty entries are removed so that repeated
        /// spaces do not create empty tokens.
        /// </summary>
        private static char[] _messageSeparator = new char[1] { ' ' };
        /// <summary>
        /// Holds the input-port values from 16 to 19 in enum order. GetSensorData builds one query
        /// block for each of them.
        /// </summary>
        private static IEnumerable<OzLegoSensorInputPort> _sensorMotorList = Enum.GetValues(typeof(OzLegoSensorInputPort)).Cast<OzLegoSensorInputPort>().Where(x => (byte)x >= 16 && (byte)x <= 19);
        /// <summary>
        /// Holds the pending read tasks for each motor letter. handleRead adds to a list and
        /// sendReplyToReadCommand empties it after one reply. Each list also serves as its own lock
        /// object.
        /// </summary>
        private Dictionary<char, List<OzMessageDeliveryTask>> Readers;
        /// <summary>
        /// Holds the text of the last accepted command, used by LastMessageEquals to drop immediate
        /// repeats.
        /// </summary>
        private string _lastCommand;
        /// <summary>
        /// Default speed for commands that give none. It is set to 20 at init and changed by "speed
        /// N".
        /// </summary>
        int _motorSpeed;
        /// <summary>
        /// Last reported position for motors A to D. float.MaxValue marks that no reading has
        /// arrived yet.
        /// </summary>
        private float[] _previousSIValues;

        #region Properties

        /// <summary>
        /// Target degrees stored by a "set" command. They are read back when the matching 0xED
        /// position reply arrives.
        /// </summary>
        int _AMotorDeg;
        int _BMotorDeg;
        int _CMotorDeg;
        int _DMotorDeg;
        /// <summary>
        /// Speed to use for the pending "set" move of each motor.
        /// </summary>
        int _AMotorDegSpeed;
        int _BMotorDegSpeed;
        int _CMotorDegSpeed;
        int _DMotorDegSpeed;
        /// <summary>
        /// Records the last on or off state requested through SendSwitchOnOff.
        /// </summary>
        public bool State { get; set; }
        #endregion

        #endregion

        /// <summary>
        /// Runs once when the device is loaded or created, and resets all per-session state. The
        /// sentinel float.MaxValue makes the first reading of each motor always produce a message.
        /// </summary>
        protected sealed override void PerformInitLoadedOrCreated3(OzCreateAction createAction)
        {
            _previousSIValues = new float[4] {
                float.MaxValue,float.MaxValue,float.MaxValue,float.MaxValue
            };
            _motorSpeed = 20;
            // 44 is four ports times the 11-step index advance that GetSensorData applies to each
            // port.
            base.ResponseSize = 44;
            Readers = new Dictionary<char, List<OzMessageDeliveryTask>>{
                {'A',new List<OzMessageDeliveryTask>() },
                {'B', new List<OzMessageDeliveryTask>() },
                {'C', new List<OzMessageDeliveryTask>() },
                {'D', new List<OzMessageDeliveryTask>() },
            };
            // Called last so that subclass setup sees Readers and the speed already initialised.
            PerformInitLoadedOrCreated4(createAction);
        }

        protected virtual void PerformInitLoadedOrCreated4(OzCreateAction createAction)
        {

        }

        /// <summary>
        /// Expects the lower-cased text from In. A bare "read" has no second token, so it falls
        /// back to reading all four motors.
        /// </summary>
        private OzProcResult handleRead(OzMessageDeliveryTask task, string message)
        {
            if (!message.StartsWith("read"))
                return OzProcResult.Rejected;
            string[] parameters;
            if (!hasParameter(message, out parameters))
                parameters = new string[2] { "read", "ABCD" };
            // Reached only with two or more tokens. It rejects words such as "reading a" that
            // merely start with "read".
            if (parameters[0].ToLowerInvariant() != "read")
                return OzProcResult.Rejected;
            if (parameters.Length < 2)
                return OzProcResult.Rejected;
            var motors = parameters[1].ToUpperInvariant();
            // Unknown letters are skipped. Each valid letter registers the task and sends its own
            // query, so "read ab" sends two queries. A letter given twice adds the task twice.
            foreach (var motorChar in motors)
            {
                if (!Readers.ContainsKey(motorChar))
                    continue;
                lock (Readers[motorChar])
                {
                    Readers[motorChar].Add(task);
                }
                var motorSensor = GetPortMotorByChar(motorChar);
                if (motorSensor != OzLegoSensorInputPort.None)
                {
                    var data = GetSensorData((byte)motorSensor);
                    // The 0xEC tag marks the reply as a plain read. IsMySensorData recognises this
                    // prefix.
                    SendLegoData(data, new byte[2] { 0xEC, (byte)motorSensor });
                }
            }
            // Accepted even when no letter was valid, so later handlers never see such a message.
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// Handles "break ..." and "release ...". Both verbs share the parsing and differ only in
        /// the brake flag passed to StopMotor.
        /// </summary>
        private OzProcResult handleBrakeRelease(string message)
        {
            if (!message.StartsWith("release") && !message.StartsWith("break"))
                return OzProcResult.Rejected;
            var parameters = message.Split(_messageSeparator, StringSplitOptions.RemoveEmptyEntries);
            OzLegoDevMotor_Enum motors = OzLegoDevMotor_Enum.None;
            var motorsParams = "ABCD";
            // A missing argument and "all" both mean all four motors.
            if (parameters.Length > 1 && parameters[1] == "all")
            {
                motorsParams = "ABCD";
            }
            else if (parameters.Length > 1)
            {
                motorsParams = parameters[1].ToUpperInvariant();
            }

            // Unlike parseMotorParams, invalid characters are skipped rather than ending the scan.
            // For example "a-c" selects A and C.
            foreach (var c in motorsParams)
            {
                var motor = GetMotorByChar(c);
                if (motor != OzLegoDevMotor_Enum.None)
                {
                    motors |= motor;
                }
            }
            // If no valid letter was found, the command applies to every motor instead of being
            // rejected.
            if (motors == OzLegoDevMotor_Enum.None)
            {
                motors = OzLegoDevMotor_Enum.All;
            }

            // "release" stops without the brake flag, so the motors coast. "break" stops with the
            // brake engaged.
            if (message.StartsWith("release"))
            {
                StopMotor((byte)motors, false);
            }
            else
            {
                StopMotor((byte)motors, true);
            }
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// Entry point for start and stop requests, both from handleStartStop and from the
        /// switch-controller interface.
        /// </summary>
        public void SendSwitchOnOff(bool state, OzMessage msg)
        {
            // An identical repeat of the previous command text is ignored. The call also records
            // the text as the last command.
            if (LastMessageEquals(msg.Text))
                return;
            State = state;
            var parameters = msg.Text.Split(_messageSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (state)
            {
                // A bare "start" runs mask 15 (binary 1111) at the default speed, without any
                // angle limit.
                if (parameters.Length == 1)
                    StartMotorWithAngle(15, _motorSpeed);
                else
                {
                    // Removes the first word and parses the rest as a motor command. For example,
                    // "start ab 60 320" becomes "ab 60 320".
                    string payload = msg.Text.ToLowerInvariant().Trim();
                    CyneTraStrings.Splithead(' ', ref payload);
                    handleMotorCommand(payload);
                }
            }
            else
            {
                // A bare "stop" stops mask 15 with the brake on.
                if (parameters.Length < 2)
                {
                    StopMotor(15);
                    return;
                }
                // Only the leading motor letters count, so "stop ab" stops A and B. Text that
                // starts with no motor letter falls back to all motors.
                var motors = parseMotorParams(parameters[1]);
                if (motors == OzLegoDevMotor_Enum.None)
                    StopMotor(15);
                else
                    StopMotor((byte)motors);
            }
        }

        /// <summary>
        /// The verb is matched by prefix and case-insensitively. The message is accepted even when
        /// SendSwitchOnOff drops it as a repeat.
        /// </summary>
        private OzProcResult handleStartStop(string msgstr, OzMessage msg)
        {
            if (msgstr.StartsWith("start", StringComparison.InvariantCultureIgnoreCase))
            {
                SendSwitchOnOff(true, msg);
                return OzProcResult.Accepted;
            }
            else if (msgstr.StartsWith("stop", StringComparison.InvariantCultureIgnoreCase))
            {
                SendSwitchOnOff(false, msg);
                return OzProcResult.Accepted;
            }
            return OzProcResult.Rejected;
        }

        /// <summary>
        /// The form is "set &lt;motors&gt; &lt;degrees&gt; [speed]". The move itself is not started
        /// here: it waits for the motor's current position to come back.
        /// </summary>
        private OzProcResult handleSetCommand(string message)
        {
            if (!message.StartsWith("set", StringComparison.InvariantCultureIgnoreCase))
                return OzProcResult.Rejected;
            string[] parameters;
            if (!hasParameter(message, out parameters))
                return OzProcResult.Rejected;
            if (parameters.Length < 3)
                return OzProcResult.Rejected;
            var motors = parameters[1].ToUpperInvariant();
            int speed;
            // A given speed is clamped to the range -100 to 100 and truncated. Without one, the
            // current default speed is used.
            if (parameters.Length > 3 && int.TryParse(parameters[3], out speed))
                speed = (int)LimitSpeed(speed);
            else
                speed = _motorSpeed;
            foreach (var motorChar in motors)
            {
                var motorSensor = GetPortMotorByChar(motorChar);
                // When the target parses, the device sends a position query tagged 0xED. The reply
                // later drives turnMotorBy.
                if (motorSensor != OzLegoSensorInputPort.None && setMotorPosition(motorSensor, parameters[2], speed))
                {
                    var data = GetSensorData((byte)motorSensor);
                    SendLegoData(data, new Byte[2] { 0xED, (byte)motorSensor });
                }
            }
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// The speed is stored even when the degrees fail to parse. A failed int.TryParse also sets
        /// the stored target to 0, and then no query is sent.
        /// </summary>
        private bool setMotorPosition(OzLegoSensorInputPort motorSensor, String degrees, int speed)
        {
            switch (motorSensor)
            {
                case OzLegoSensorInputPort.A:
                    _AMotorDegSpeed = speed;
                    if (int.TryParse(degrees, out _AMotorDeg))
                        return true;
                    break;
                case OzLegoSensorInputPort.B:
                    _BMotorDegSpeed = speed;
                    if (int.TryParse(degrees, out _BMotorDeg))
                        return true;
                    break;
                case OzLegoSensorInputPort.C:
                    _CMotorDegSpeed = speed;
                    if (int.TryParse(degrees, out _CMotorDeg))
                        return true;
                    break;
                case OzLegoSensorInputPort.D:
                    _DMotorDegSpeed = speed;
                    if (int.TryParse(degrees, out _DMotorDeg))
                        return true;
                    break;
                default:
                    return false;
            }
            return false;
        }

        /// <summary>
        /// A bare "speed" replies with the current default speed. "speed N" changes it without any
        /// reply.
        /// </summary>
        private OzProcResult handleSpeed(OzMessageDeliveryTask task, string msgstr)
        {
            if (!msgstr.StartsWith("speed", StringComparison.InvariantCultureIgnoreCase))
                return OzProcResult.Rejected;
            if (msgstr == "speed")
            {
                Msg.Reply(task.Message, _motorSpeed.ToString());
                return OzProcResult.Accepted;
            }
            var parameters = msgstr.Split(_messageSeparator, StringSplitOptions.RemoveEmptyEntries);

            double result;
            // For example "speed 150" is clamped to 100, and "speed 33.7" becomes 33 after
            // truncation. Text that is not a number is rejected, so later handlers still get to
            // try it.
            if (parameters.Length > 1 && CyneTraStrings.TryToDoubleInvariant(parameters[1], out result))
            {
                result = LimitSpeed(result);
                _motorSpeed = (int)result;
                return OzProcResult.Accepted;
            }
            return OzProcResult.Rejected;
        }

        /// <summary>
        /// Limits the input value in [-100, 100]. 
        /// If the value is not in the interval it will return the 
        /// least extreme border.
        /// </summary>
        /// <param name="value"></param>
        private double LimitSpeed(double value)
        {
            if (value > 100)
                return 100;
            else if (value < -100)
                return -100;
            else
                return value;
        }

        /// <summary>
        /// Help text shown by the help handler. It only describes the syntax, and the parsers below
        /// decide what is actually accepted.
        /// </summary>
        public override string GetHelpMsg()
        {
            var sb = new StringBuilder();
            sb.AppendLine("Available commands:");
            sb.AppendLine("----------------------------");
            sb.AppendLine("help");
            sb.AppendLine("subscribe");
            sb.AppendLine("unsubscribe");
            sb.AppendLine("subscribers");
            sb.AppendLine("speed 80 - set the default speed to 80% (-100% to +100%)");
            sb.AppendLine("start AB - start motors A and B");
            sb.AppendLine("start AB 60 - start motors A and B at speed 60%");
            sb.AppendLine("start AB 60 320 - start motors A and B at speed 60% and rotate 320°");
            sb.AppendLine("AB 60 320 - same as start AB 60 320 (start is optional)");
            sb.AppendLine("stop - stop all motors");
            sb.AppendLine("stop AB - stop motors A and B");
            sb.AppendLine("set AB 45 - turn motor A and B to position 45°");
            sb.AppendLine("break AB - turn the breaks on for motor A and B");
            sb.AppendLine("release AB - release the breaks of motor A and B");
            sb.AppendLine("A -30 90; B +30 - Multiple commands separated with a semicolon");
            sb.AppendLine("read A");

            return sb.ToString();
        }

        #region Lego Functions

        #region Motor

        #region Event Handling

        protected override Boolean OnDataReceived(byte[] bytes)
        {
            // The second byte identifies the port. A reply for an undefined port is rejected
            // before any parsing.
            OzLegoSensorInputPort portByte = (OzLegoSensorInputPort)bytes[1];
            if (!Enum.IsDefined(typeof(OzLegoSensorInputPort), portByte))
                return false;
            byte type;
            byte mode;
            float value;
            if (!TryParseReceivedData(bytes, out type, out mode, out value))
                return false;
            int intValue = (int)value;

            //Port View response
            if (type == 126)
            {
                // Reports the port with the value 0 instead of a position. The polling path runs
                // only if no pending read consumed the reply.
                if (SendReadValue(portByte.ToString() + " 0", bytes[0], String.Empty))
                    return true;
                handleMessagePollingResponse(0, portByte.ToString() + " 0",  string.Empty);
                return true;
            }

            //Motor set response
            if (bytes[0] == 0xED)
            {
                // This reply answers a "set" query, so the position is used to finish the move
                // instead of producing a message.
                setMotorDeg(bytes[1], intValue);
                return true;
            }

            //Motor pos response
            var value2 = convertDegree(intValue);
            var msg = portByte.ToString() + " " + value2.ToString();
            // SendReadValue gets the first chance at the reply. Only when it does not consume the
            // reply does the value go through change-based polling.
            if (SendReadValue(msg, bytes[0], String.Empty))
                return true;
            handleMessagePollingResponse(value2, portByte.ToString() + " " + value2.ToString(),  string.Empty);
            return true;
        }

        /// <summary>
        /// Ignores port bytes that are not defined in the enum, so an unknown port never starts a
        /// motor.
        /// </summary>
        private void setMotorDeg(byte port, int value)
        {
            if (!Enum.IsDefined(typeof(OzLegoSensorInputPort), port))
                return;
            OzLegoSensorInputPort motor = (OzLegoSensorInputPort)Enum.ToObject(typeof(OzLegoSensorInputPort), port);
            turnMotorBy(motor, value);
        }

        /// <summary>
        /// Only the 0xEC prefix used by plain read queries is claimed here.
        /// </summary>
        protected override bool IsMySensorData(byte prefix)
        {
            return (prefix == 0xEC);
        }

        /// <summary>
        /// Expects text of the form "&lt;letter&gt; &lt;value&gt;" after uppercasing. Any other
        /// shape is dropped. Each letter updates its own slot in _previousSIValues.
        /// </summary>
        protected override void handleMessagePollingResponse(float siValue,string msg, string mode)
        {
            msg = msg.ToUpperInvariant();
            var msgCompontents = msg.Split();
            if (msgCompontents.Length != 2)
                return;
            switch (msgCompontents[0])
            {
                case "A":
                    motorMessagePolling('A', ref _previousSIValues[0], siValue, msg, mode);
                    break;
                case "B":
                    motorMessagePolling('B', ref _previousSIValues[1], siValue, msg, mode);
                    break;
                case "C":
                    motorMessagePolling('C', ref _previousSIValues[2], siValue, msg, mode);
                    break;
                case "D":
                    motorMessagePolling('D', ref _previousSIValues[3], siValue, msg, mode);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Waiting readers are answered on every reading, whether or not the value changed.
        /// </summary>
        private void motorMessagePolling(char motorChar, ref float previousSIValue,float siValue, string msg, string mode)
        {
            sendReplyToReadCommand(motorChar, msg);

            // The first reading of a motor is always sent as a message and becomes the baseline.
            if (previousSIValue == float.MaxValue)
            {
                previousSIValue = siValue;
                _previousMsg = msg;
                SendMessageWihtLegoSensorTags(msg, mode);
                return;
            }
            // Unless MessageOnEveryRead is set, an unchanged value ends the call here. The stored
            // previous value and message are then left as they were.
            if (!MessageOnEveryRead && previousSIValue == siValue)
                return;

            // The four policies are tried in a fixed order: every poll, above, below, then
            // significant change. The first one that sends a message stops the rest.
            if (!messageOnEveryPoll(msg, mode))
            {
                if (!messageIfAbove(previousSIValue, siValue, msg, mode))
                    if (!messageIfBelow(previousSIValue, siValue, msg, mode))
                        messageIfSignificantChange(previousSIValue, siValue, msg, mode);
            }
            // The baseline is updated whether or not a message was sent.
            previousSIValue = siValue;
            _previousMsg = msg;
        }

        /// <summary>
        /// Each waiting task receives exactly one reply, and the list is then cleared. The lock is
        /// the same list object that handleRead locks.
        /// </summary>
        private void sendReplyToReadCommand(char motorChar, string msg)
        {
            lock (Readers[motorChar])
            {
                foreach (var task in Readers[motorChar])
                {
                    Msg.Reply(task.Message, msg);
                }
                Readers[motorChar].Clear();
            }
        }

        /// <summary>
        /// The mode argument is not used. The tags come from the text instead, so "A 270" yields
        /// the tags LegoSensorMode MOTOR_A and LegoSensorValue 270.
        /// </summary>
        protected override void SendMessageWihtLegoSensorTags(string messageText, string mode)
        {
            var parts = messageText.Split();
            if (parts.Length != 2)
                return;
            var messageToSend = new OzMessage(this.ID, ID, "", "", messageText);
            messageToSend.Tags.AddTag("LegoSensor", "");
            messageToSend.Tags.AddTag("LegoSensorMode", "MOTOR_" + parts[0]);
            messageToSend.Tags.AddTag("LegoSensorValue", parts[1]);
            messageToSend.Tags.AddTag("BULK");
            Msg.Out(messageToSend);
        }

        #endregion

        #region GetSensorData

        /// <summary>
        /// Every call queries all four motor ports, whichever motor was asked for. The index only
        /// sets the starting value and grows by 11 per port, so a start of 16 gives 16, 27, 38 and
        /// 49.
        /// </summary>
        public override byte[] GetSensorData(byte index = 0)
        {
            var result = new byte[0];
            foreach (OzLegoSensorInputPort port in _sensorMotorList)
            {
                result = CyneTraStrings.ConcatByteArrays(new byte[2][] { result, motorSensorData((byte)port, index) });
                index += 11;
            }
            return result;
        }

        /// <summary>
        /// Each port's block concatenates four pieces in a fixed order: type/mode, SI, raw and
        /// percent. All of them use the current Mode.
        /// </summary>
        private byte[] motorSensorData(byte port, byte index)
        {
            return CyneTraStrings.ConcatByteArrays(new byte[4][] {
                    getTypeMode(port, index),
                    readySI(port, Mode,index),
                    readyRaw(port, Mode,index),
                    readyPercent(port,Mode,index)
                });
        }

        #endregion

        #region Commands

        /// <summary>
        /// Fixed address, identical to MOTORSADDRESS. The setter inherited from the base class is
        /// not overridden here.
        /// </summary>
        public override string Address
        {
            get { return "LEGO__MOTORS"; }
        }

        /// <summary>
        /// Runs the motors in the mask until they are stopped. The speed is not clamped here, and
        /// StartMotorWithAngle clamps it before calling.
        /// </summary>
        private void StartMotor(byte motors, int speed)
        {
            //Speed is a value from -100 to +100, setting the direction and the speed of the motor
            var speedHex = OzProtocolLego.getPackedOutputHexString(speed, 1);
            var opCodeSpeed = new Byte[3] { OUTPUT_SPEED, 0x00, motors };
            var opCodeStart = new Byte[3] { OUTPUT_START, 0x00, motors };
            byte[] messageToSend = CyneTraStrings.ConcatByteArrays(new byte[4][] { 
                OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1,                  // Required for acknowledged reply  
                opCodeSpeed,          // Output formatted with the OUTPUT_SPEED Opcode
                speedHex,             // Speed value -100 to 100 
                opCodeStart      // Start the motors
            });
            SendLegoData(messageToSend);
        }

        /// <summary>
        /// After clamping, a speed of 0 becomes a braked stop, and an angle of 0 runs without any
        /// limit.
        /// </summary>
        private void StartMotorWithAngle(byte motors, int speed, int angle = 0)
        {
            speed = (int)LimitSpeed(speed);
            if (speed == 0)
            {
                StopMotor(motors);
                return;
            }
            if (angle == 0)
            {
                StartMotor(motors, speed);
                return;
            }

            // The angle is kept positive and the direction moves into the sign of the speed. For
            // example, speed 50 with angle -90 becomes speed -50 with angle 90.
            if (angle < 0)
            {
                angle *= -1;
                speed *= -1;
            }
            var opCode = new byte[3] { OUTPUT_STEP_SPEED, 0x81, 0x00 };
            var motorsProgArgument = OzProtocolLego.getPackedOutputHexString(motors, 1);
            var speedProgArgument = OzProtocolLego.getPackedOutputHexString(speed, 1);
            // The angle goes in the middle of the three step arguments, with a zero packed on each
            // side of it.
            var stepProgArgument = OzProtocolLego.getPackedOutputHexString(0, 3);
            var stepEndArgument = OzProtocolLego.getPackedOutputHexString(angle, 3);
            var endArgument = OzProtocolLego.getPackedOutputHexString(0x01, 1);

            byte[] messageToSend = CyneTraStrings.ConcatByteArrays(new byte[8][] {
                OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1,                  // Required for acknowledged reply  
                opCode,          // Output formatted
                motorsProgArgument,
                speedProgArgument,             // Speed value -100 to 100 
                stepProgArgument,      //Step to change speed
                stepEndArgument,
                stepProgArgument,
                endArgument
            });
            SendLegoData(messageToSend); 
        }

        /// <summary>
        /// The mask byte selects the motors. The last byte is 1 to brake and 0 to coast, and
        /// braking is the default.
        /// </summary>
        private void StopMotor(byte motors, bool isbrake = true)
        {
            var motorByte = motors;
            var breakByte = isbrake ? (byte)0x1 : (byte)0x0;
            var opCodeStop = new Byte[4] { OUTPUT_STOP, 0x00, motorByte, breakByte };
            byte[] messageToSend = CyneTraStrings.ConcatByteArrays(new byte[2][] { 
                OzProtocolLego.DIRECT_COMMAND_REPLY_PREFIX1,                  // Required for acknowledged reply  
                opCodeStop         // Formatting for this message is in the Output Command -> Power Block
            });
            SendLegoData(messageToSend);
        }

        #endregion

        #endregion
        #region Validation

        /// <summary>
        /// Most handlers get the lower-cased and trimmed text. The system handler receives the
        /// original text, and the switch controller receives the whole message. The order of the
        /// handlers matters. For example, "speed 50" must be taken before the bare-number handler,
        /// and "50 90" must be taken before per-motor parsing.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            string msgstr = task.Message.Text.ToLowerInvariant().Trim();

            if (OzMH_SystemMessages.In(this, task.Message.Text, task.Message) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (OzMH_Help.In(this, msgstr, task.Message) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (OzMH_SwitchControllerLazy.In(this, task.Message) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleSpeed(task, msgstr) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleRead(task, msgstr) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleBrakeRelease(msgstr) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleStartStop(msgstr, task.Message) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleSetCommand(msgstr) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleSimpleIntAsSpeed(msgstr) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            if (handleMultiMotorCommands(msgstr) == OzProcResult.Accepted)
                return OzProcResult.Accepted;

            return base.In(task);
        }

        /// <summary>
        /// Each part separated by a semicolon runs on its own, and the result is that of the last
        /// part. "a 30 90; b 20" runs both parts. "a 30 90;" still runs A but returns Rejected,
        /// because the empty last part is rejected.
        /// </summary>
        private OzProcResult handleMultiMotorCommands(string message)
        {
            if (message.Contains(";"))
            {
                var parts = message.Split(';');
                var BEST_EFFORT = OzProcResult.Rejected;
                foreach (var p in parts)
                {
                    BEST_EFFORT = handleMotorCommand(p.Trim());
                }
                return BEST_EFFORT;
            }
            else
            {
                return handleMotorCommand(message.Trim());
            }
        }

        /// <summary>
        /// Form "&lt;speed&gt; &lt;angle&gt;" for all motors. A lone number is rejected here,
        /// because hasParameter needs at least two tokens. For example, "50 90" turns every motor
        /// 90 degrees at speed 50.
        /// </summary>
        private OzProcResult handleSimpleIntAsSpeed(string message)
        {
            string[] parameters;
            if (!hasParameter(message, out parameters))
                return OzProcResult.Rejected;
            double speed;
            if (!CyneTraStrings.TryToDoubleInvariant(parameters[0], out speed))
                return OzProcResult.Rejected;
            OzLegoDevMotor_Enum motor = OzLegoDevMotor_Enum.All;
            double angle = 0;
            if (parameters.Length > 1)
                CyneTraStrings.TryToDoubleInvariant(parameters[1], out angle);

            // A command that gives an angle always runs and becomes the last command. A command
            // without an angle is dropped if its text repeats the previous command.
            if (angle != 0)
                _lastCommand = message;
            else if (LastMessageEquals(message))
                return OzProcResult.Rejected;
            StartMotorWithAngle((byte)motor, (int)speed, (int)angle);
            return OzProcResult.Accepted;
        }

        /// <summary>
        /// Form "&lt;motors&gt; [speed] [angle]". For example, "ab 60 320" turns A and B by 320
        /// degrees at speed 60. "ab" alone runs them continuously at the default speed.
        /// </summary>
        private OzProcResult handleMotorCommand(string message)
        {
            #region Check Params
            string[] parameters;
            // The return value is ignored: only the tokens are needed, and an empty string yields
            // zero tokens.
            hasParameter(message, out parameters);
            if (parameters.Length == 0)
                return OzProcResult.Rejected;

            double angle = 0;
            double speed = _motorSpeed;
            OzLegoDevMotor_Enum motors = parseMotorParams(parameters[0]);
            if (motors == OzLegoDevMotor_Enum.None)
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Cannot process message, no motor is specified: '" + parameters[0] + "'");
                return OzProcResult.Rejected;
            }
            // The speed is not clamped here. StartMotorWithAngle clamps it and truncates it to an
            // int.
            if (parameters.Length > 1
                && !CyneTraStrings.TryToDoubleInvariant(parameters[1], out speed))
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Cannot process message, invalid speed: '" + parameters[1] + "'");
                return OzProcResult.Rejected;
            }
            if (parameters.Length > 2
                && !CyneTraStrings.TryToDoubleInvariant(parameters[2], out angle))
            {
                OzLogger.Log(LogSource, LogLevel.Debug, "Cannot process message, invalid angle: '" + parameters[2] + "'");
                return OzProcResult.Rejected;
            }

            if (angle != 0)
                _lastCommand = message;
            else if (LastMessageEquals(message))
                return OzProcResult.Rejected;
            #endregion

            StartMotorWithAngle((byte)motors, (int)speed, (int)angle);

            return OzProcResult.Accepted;
        }

        /// <summary>
        /// The rotation argument enters as the current position reported by the brick. It is
        /// replaced by the relative turn towards the stored target, and that turn then runs at the
        /// stored speed.
        /// </summary>
        private void turnMotorBy(OzLegoSensorInputPort motorSensor, int rotation)
        {
            switch (motorSensor)
            {
                case OzLegoSensorInputPort.A:
                    if (setMotorDegress(_AMotorDeg, ref rotation))
                        return;
                    StartMotorWithAngle((byte)OzLegoDevMotor_Enum.MotorA, _AMotorDegSpeed, rotation);
                    break;
                case OzLegoSensorInputPort.B:
                    if (setMotorDegress(_BMotorDeg, ref rotation))
                        return;
                    StartMotorWithAngle((byte)OzLegoDevMotor_Enum.MotorB, _BMotorDegSpeed, rotation);
                    break;
                case OzLegoSensorInputPort.C:
                    if (setMotorDegress(_CMotorDeg, ref rotation))
                        return;
                    StartMotorWithAngle((byte)OzLegoDevMotor_Enum.MotorC, _CMotorDegSpeed, rotation);
                    break;
                case OzLegoSensorInputPort.D:
                    if (setMotorDegress(_DMotorDeg, ref rotation))
                        return;
                    StartMotorWithAngle((byte)OzLegoDevMotor_Enum.MotorD, _DMotorDegSpeed, rotation);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Wraps the difference between target and current position into the range -180 to 180, so
        /// the motor takes the shorter way. Target 10 with current 350 gives -340, which becomes
        /// 20. Target 350 with current 10 gives 340, which becomes -20. Returns true when no turn
        /// is needed.
        /// </summary>
        private bool setMotorDegress(int toDegrees, ref int rotation)
        {
            int newDeg = convertDegree(toDegrees);
            int currentDeg = convertDegree(rotation);
            int turnBy = newDeg - currentDeg;
            if (Math.Abs(turnBy) > 180)
            {
                if (turnBy > 0)
                    turnBy = -(360 - turnBy);
                else
                    turnBy = 360 + turnBy;
            }
            rotation = turnBy;
            return (rotation == 0);
        }

        /// <summary>
        /// C# % keeps the sign of the dividend, so negative results are shifted up by 360. For
        /// example, -30 gives 330 and 725 gives 5.
        /// </summary>
        private int convertDegree(int degree)
        {
            int devidedDegree = degree % 360;
            if (devidedDegree < 0)
                devidedDegree = devidedDegree + 360;
            return devidedDegree;
        }

        /// <summary>
        /// Besides comparing, it always records the message as the last command. A run of
        /// alternating commands therefore never counts as a repeat.
        /// </summary>
        private bool LastMessageEquals(string message)
        {
            if (String.IsNullOrEmpty(_lastCommand))
            {
                _lastCommand = message;
                return false;
            }
            if (_lastCommand == message)
                return true;
            _lastCommand = message;
            return false;
        }

        /// <summary>
        /// Always fills parameters, even when it returns false. The result only says whether there
        /// are at least two tokens.
        /// </summary>
        private bool hasParameter(String message, out string[] parameters)
        {
            parameters = message.Split(_messageSeparator, StringSplitOptions.RemoveEmptyEntries);
            if (parameters.Length < 2)
                return false;
            return true;
        }

        /// <summary>
        /// Only upper-case letters are recognised, so callers uppercase the text first.
        /// </summary>
        private OzLegoDevMotor_Enum GetMotorByChar(char c)
        {
            switch (c)
            {
                case 'A':
                    return OzLegoDevMotor_Enum.MotorA;
                case 'B':
                    return OzLegoDevMotor_Enum.MotorB;
                case 'C':
                    return OzLegoDevMotor_Enum.MotorC;
                case 'D':
                    return OzLegoDevMotor_Enum.MotorD;
                default:
                    return OzLegoDevMotor_Enum.None;
            }
        }

        private OzLegoSensorInputPort GetPortMotorByChar(char c)
        {
            switch (c)
            {
                case 'A':
                    return OzLegoSensorInputPort.A;
                case 'B':
                    return OzLegoSensorInputPort.B;
                case 'C':
                    return OzLegoSensorInputPort.C;
                case 'D':
                    return OzLegoSensorInputPort.D;
                default:
                    return OzLegoSensorInputPort.None;
            }
        }

        /// <summary>
        /// Combines motor bits until the first character that is not a motor letter. "AB-C" gives
        /// A|B, and "XA" gives None. A repeated letter sets the same bit again without effect.
        /// </summary>
        private OzLegoDevMotor_Enum parseMotorParams(string motorParam)
        {
            OzLegoDevMotor_Enum motors = OzLegoDevMotor_Enum.None;
            motorParam = motorParam.ToUpperInvariant();
            foreach (var c in motorParam)
            {
                var motor = GetMotorByChar(c);
                if (motor == OzLegoDevMotor_Enum.None)
                    break;
                motors = motors | motor;
            }
            return motors;
        }

        #endregion

        #endregion
    }
}
