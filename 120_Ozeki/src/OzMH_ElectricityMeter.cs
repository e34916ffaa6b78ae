/*
 * Turns text commands into calls on an IOzMH_ElectricityMeter, passing each call the OzMessage
 * that came with the command. Read commands take the form "get<name>" or "read<name>". Set
 * commands take the form "set<name>,<value>", and their value is checked or converted before it
 * reaches the meter. Each handler owns a pattern array that is built once by a static initialiser.
 * A handler locks the meter, matches the string case-insensitively and, on a match, calls the
 * meter and returns true. In tries the handlers in a fixed order and returns OK on the first
 * match, or ERROR_UNKNOWN_COMMAND if none matches. GetHelp describes the same commands for users.
 */
using System;
using System.Text.RegularExpressions;

namespace Ozeki
{
   /// <summary>
   /// Holds no per-call state; its only fields are the pattern arrays, filled once by static
   /// initialisers and afterwards only read.
   /// </summary>
   public class OzMH_ElectricityMeter
   {
      // The starting point of the command interpreter.
      // It parses the command line and delegates the processing to the meter.
      public static OzProcResult In(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         // Null or empty input is reported as an unknown command before any handler runs or any
         // lock is taken.
         if (string.IsNullOrEmpty(stringRep))
         {
            return OzProcResult.ERROR_UNKNOWN_COMMAND;
         }

         // Handlers are tried in this order and the first that returns true ends the search with
         // OK. Every pattern is anchored at both ends and no two handlers share a pattern, so at
         // most one handler can accept a given string. Each handler takes and releases the meter
         // lock on its own, so a string that matches late in the list, or matches nothing, passes
         // through up to 35 lock-and-match rounds.
         if (handle_ReadVolt(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadCurrent(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadActivePower(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadApparentPower(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadReactivePower(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadPowerFactor(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadPhaseAngle(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadFrequency(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadImportActiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadExportActiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadImportReactiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadExportReactiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadTotalSystemPowerDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadMaximumTotalSystemPowerDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadCurrentSystemPositivePowerDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadMaximumSystemPositivePowerDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadCurrentSystemReversePowerDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadMaximumSystemReversePowerDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadCurrentDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadMaximumCurrentDemand(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadTotalActiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadTotalReactiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadCurrentResettableTotalActiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadCurrentResettableTotalReactiveEnergy(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadPulseOutput1Width(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_SetPulseOutput1Width(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadPulse1EnergyType(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_SetPulse1EnergyType(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadDeviceSettings(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_SetDeviceSettings(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadPulse1Constant(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_SetPulse1Constant(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadMeasurementMode(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_SetMeasurementMode(c, stringRep, msg)) return OzProcResult.OK;
         if (handle_ReadRunningTime(c, stringRep, msg)) return OzProcResult.OK;

         // Reached when no handler accepted the string. This includes a known command name with an
         // argument that fails its handler's checks, such as "setPulseOut,70" or
         // "setDeviceSettings,0-0-100-1".
         return OzProcResult.ERROR_UNKNOWN_COMMAND;
      }

      /// <summary>
      /// Returns the command list shown to users, one CRLF-separated line per command with the name
      /// wrapped in &lt;B&gt; tags. Only the short "get" spellings are listed, though the handlers
      /// also accept "read" and the longer names. The value ranges given here match the checks in
      /// the set handlers, so a change to one should be mirrored in the other.
      /// </summary>
      public static string GetHelp()
      {
         return
             "-- Measured values\r\n" +
             "<B>getVolt</B> - Read the voltage (Volts)\r\n" +
             "<B>getCurr</B> - Read the current (Amps)\r\n" +
             "<B>getActivePwr</B> - Read the active power (Watts)\r\n" +
             "<B>getApparentPwr</B> - Read the apparent power (VoltAmps)\r\n" +
             "<B>getReactivePwr</B> - Read the reactive power (VAr)\r\n" +
             "<B>getPwrFactor</B> - Read the power factor (none)\r\n" +
             "<B>getPhaseAngle</B> - Read the phase angle (Degree)\r\n" +
             "<B>getFreq</B> - Read the frequency  (Hz)\r\n" +
             "<B>getImportActiveEnergy</B> - Read the import active energy (kwh)\r\n" +
             "<B>getExportActiveEnergy</B> - Read the export active energy (kwh)\r\n" +
             "<B>getImportReactiveEnergy</B> - Read the import reactive energy (kvarh)\r\n" +
             "<B>getExportReactiveEnergy</B> - Read the export reactive energy (kvarh)\r\n" +
             "<B>getTotalSysPwrDemand</B> - Read the total system power demand (W)\r\n" +
             "<B>getMaxTotalSysPwrDemand</B> - Read the maximum total system power demand (W)\r\n" +
             "<B>getCurrSysPosPwrDemand</B> - Read the current system positive power demand (W)\r\n" +
             "<B>getMaxSysPosPwrDemand</B> - Read the maximum system positive power demand (W)\r\n" +
             "<B>getCurrSysReversePwrDemand</B> - Read the current system reserve power demand (W)\r\n" +
             "<B>getMaxSysReversePwrDemand</B> - Read the maximum system reserve power demand (W)\r\n" +
             "<B>getCurrDemand</B> - Read the current demand (Amps)\r\n" +
             "<B>getMaxCurrDemand</B> - Read maximum current demand (Amps)\r\n" +
             "<B>getTotalActiveEnergy</B> - Read the total active energy (kwh)\r\n" +
             "<B>getTotalReactiveEnergy</B> - Read the total reactive energy (kvarh)\r\n" +
             "<B>getCurrResettableTotalActiveEnergy</B> - Read the current resettable total active energy (kwh)\r\n" +
             "<B>getCurrResettableTotalReactiveEnergy</B> - Read the current resettable total reactive energy (kvarh)\r\n" +
             "\r\n" +
             "-- Device settings\r\n" +
             "<B>getPulseOut</B> - Read the pulse output 1 width\r\n" +
             "<B>setPulseOut,60</B> - Set the pulse output 1 width to 60ms [valid values: 60, 100, 200]\r\n" +
             "<B>getPulse1EnergyType</B> -  Read the pulse 1 energy type\r\n" +
             "<B>setPulse1EnergyType,1</B> - Set the pulse 1 energy type to import Wh [1 = import Wh / 2 = import and export Wh / 4 = export Wh / 5 = import VArh / 6 = import and export VArh / 8=export VArh]\r\n" +
             "<B>getDeviceSettings</B> - Returns the device settings\r\n" +
             "<B>setDeviceSettings,0-0-10-1</B> - Sets the demand interval to off, slide time to off, scroll time to 10 sec and backlight time to 1 min (min-min-s-min)\r\n" +
             "<B>getPulse1Constant</B> -  Read the pulse 1 constant\r\n" +
             "<B>setPulse1Constant,0</B> - Set the pulse 1 constant to 0.001 [0 = 0.001, 1 = 0.01, 2 = 0.1kwh, 3 = 1kwh] (kwh(kvarh)/imp)\r\n" +
             "<B>getMeasurementMode</B> - Read the measurement mode\r\n" +
             "<B>setMeasurementMode,1</B> - Set the measurement mode to 1 [1 = mode 1(total=import) / 2 = mode 2(total=import+export) / 3 = mode 3(total=import-export)]\r\n" +
             "<B>getRunningTime</B> - Read the total running time of the device";
      }

      /// <summary>
      /// Calls method and returns true when stringRep matches any of patterns, otherwise returns
      /// false without calling it. The value method returns is discarded, so only its side effects
      /// matter. Unlike the handlers below, it takes no lock on the meter.
      /// </summary>
      private static bool doReadTask<T>(string stringRep, string[] patterns, Func<T> method)
      {
         if (isMatch(stringRep, patterns))
         {
            method();
            return true;
         }

         return false;
      }

      /// <summary>
      /// Converts 0 to 99 into one packed-BCD byte by printing the number in decimal and reparsing
      /// those digits as hex. For example, 10 becomes "10", read as 0x10 = 16, and 99 becomes 0x99
      /// = 153. A value of 100 would read as 0x100 = 256, which does not fit a byte, and byte.Parse
      /// would throw OverflowException; that is why the caller rejects values above 99 first.
      /// </summary>
      private static byte intToBCD(int input)
      {
         return byte.Parse(input.ToString(), System.Globalization.NumberStyles.HexNumber);
      }

      /// <summary>
      /// Returns true at the first pattern that matches and false for an empty array. IgnoreCase
      /// makes "GETVOLT" and "getvolt" equivalent, and CultureInvariant keeps that case folding
      /// independent of the current thread culture.
      /// </summary>
      private static bool isMatch(string stringRep, string[] patterns)
      {
         foreach (string pattern in patterns)
         {
            if (Regex.Match(stringRep, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant).Success) return true;
         }

         return false;
      }

      /// <summary>
      /// Builds two anchored patterns per name, a "read" form and a "get" form. For example, "Volt"
      /// gives "^readvolt$" and "^getvolt$". Names are inserted into the regex unescaped, so they
      /// must not contain regex metacharacters. Lowercasing them has no effect on matching, because
      /// isMatch ignores case.
      /// </summary>
      private static string[] readPatterns(params string[] values)
      {
         System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

         foreach (string value in values)
         {
            list.Add("^read" + value.ToLower() + "$");
            list.Add("^get" + value.ToLower() + "$");
         }

         return list.ToArray();
      }

      /// <summary>
      /// Builds one "^set&lt;name&gt;,$" pattern per name. The trailing "$" is a placeholder: each
      /// set handler replaces it with its own capture group followed by "$". For example,
      /// "^setpulseout,$" becomes "^setpulseout,([0-9][0-9][0-9]?)$". Replace substitutes every
      /// "$", so a name must not contain one.
      /// </summary>
      private static string[] setPatterns(params string[] values)
      {
         System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();

         foreach (string value in values)
         {
            list.Add("^set" + value.ToLower() + ",$");
         }

         return list.ToArray();
      }

      /// <summary>
      /// Passing the long and short spellings yields four strings, such as "getpulseoutput" and
      /// "readpulseout".
      /// </summary>
      private static string[] readPulseOutput1WidtPatterns = readPatterns("pulseOutput", "pulseOut");
      /// <summary>
      /// Every read handler below has this shape: lock the meter, test the patterns, and on a match
      /// call the meter's read with msg and return true. Because all of them lock the same meter
      /// object, two threads going through these handlers never run that meter's methods at the
      /// same time.
      /// </summary>
      private static bool handle_ReadPulseOutput1Width(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readPulseOutput1WidtPatterns))
            {
               c.ReadPulseOutput1Width(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] setPulseOutput1WidtPatterns = setPatterns("pulseOutput", "pulseOut");
      private static bool handle_SetPulseOutput1Width(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            // Patterns are tried in the order the names were given to setPatterns, long name
            // first. The names differ before the comma, so at most one pattern can match a given
            // string.
            foreach (string pattern in setPulseOutput1WidtPatterns)
            {
               // The capture takes two or three digits, so "setPulseOut,60" and "setPulseOut,200"
               // reach the value check, while "setPulseOut,6" and "setPulseOut,2000" do not match
               // at all.
               string fullPattern = pattern.Replace("$", "([0-9][0-9][0-9]?)$");
               Match match = Regex.Match(stringRep, fullPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
               if (match.Success)
               {
                  // Parsed as a float because the meter takes a float width. A leading zero does
                  // no harm: "060" becomes 60 and is accepted.
                  float newWidth = float.Parse(match.Groups[1].ToString());
                  // Only these three widths are forwarded to the meter. Any other number, such as
                  // 150, moves on to the next pattern and ends with false, which In reports as an
                  // unknown command.
                  if (newWidth == 60 || newWidth == 100 || newWidth == 200)
                  {
                     c.SetPulseOutput1Width(msg, newWidth);
                     return true;
                  }
               }
            }
         }

         return false;
      }

      private static string[] readPulse1EnergyTypePatterns = readPatterns("pulse1EnergyType");
      private static bool handle_ReadPulse1EnergyType(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readPulse1EnergyTypePatterns))
            {
               c.ReadPulse1EnergyType(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] setPulse1EnergyTypePatterns = setPatterns("pulse1EnergyType");
      private static bool handle_SetPulse1EnergyType(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            foreach (string pattern in setPulse1EnergyTypePatterns)
            {
               // Captures one character after the comma. For example, "setPulse1EnergyType,6"
               // captures "6", which is parsed to byte 6 and handed to the meter unchanged.
               string fullPattern = pattern.Replace("$", "([1|2|4|5|6|8])$");
               Match match = Regex.Match(stringRep, fullPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
               if (match.Success)
               {
                  // By the help text, 1, 2 and 4 select Wh counting and 5, 6 and 8 select VArh. No
                  // mapping happens here; the meter receives the number itself.
                  byte newSetting = byte.Parse(match.Groups[1].ToString());
                  c.SetPulse1EnergyType(msg, newSetting);
                  return true;
               }
            }
         }

         return false;
      }

      private static string[] readDeviceSettingsPatterns = readPatterns("deviceSettings");
      private static bool handle_ReadDeviceSettings(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readDeviceSettingsPatterns))
            {
               c.ReadDeviceSettings(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] setDeviceSettingsPatterns = setPatterns("deviceSettings");
      private static bool handle_SetDeviceSettings(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            foreach (string pattern in setDeviceSettingsPatterns)
            {
               // Four dash-separated groups of digits, in the order the help gives: demand
               // interval, slide time, scroll time and backlight time.
               string fullPattern = pattern.Replace("$", "([0-9]+)-([0-9]+)-([0-9]+)-([0-9]+)$");
               Match match = Regex.Match(stringRep, fullPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
               if (match.Success)
               {
                  // The array is filled in place and handed to the meter only after all four
                  // values pass, so a rejected command never sends partial settings.
                  byte[] newConfig = new byte[4];
                  for (int i = 1; i <= 4; i++)
                  {
                     int j = int.Parse(match.Groups[i].ToString());
                     // A value above 99 cannot be encoded in one BCD byte. The handler returns
                     // false at once, leaving the meter untouched, and In reports an unknown
                     // command.
                     if (j > 99)
                     {
                        return false;
                     }

                     // For example, "setDeviceSettings,0-0-10-1" yields the bytes 0x00, 0x00, 0x10
                     // and 0x01.
                     byte bcd = intToBCD(j);
                     newConfig[i - 1] = bcd;
                  }

                  c.SetDeviceSettings(msg, newConfig);
                  return true;
               }
            }
         }

         return false;
      }

      private static string[] readPulse1ConstantPatterns = readPatterns("pulse1Constant");
      private static bool handle_ReadPulse1Constant(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readPulse1ConstantPatterns))
            {
               c.ReadPulse1Constant(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] setPulse1ConstantPatterns = setPatterns("pulse1Constant");
      private static bool handle_SetPulse1Constant(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            foreach (string pattern in setPulse1ConstantPatterns)
            {
               // Accepts a single digit from 0 to 3. By the help text these select 0.001, 0.01,
               // 0.1 or 1 kWh (kvarh) per impulse, but the meter receives the digit itself.
               string fullPattern = pattern.Replace("$", "([0-3])$");
               Match match = Regex.Match(stringRep, fullPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
               if (match.Success)
               {
                  // The regex has already limited the capture to one digit, so this parse cannot
                  // overflow.
                  byte newSetting = byte.Parse(match.Groups[1].ToString());
                  c.SetPulse1Constant(msg, newSetting);
                  return true;
               }
            }
         }

         return false;
      }

      private static string[] readMeasurementModePatterns = readPatterns("measurementMode");
      private static bool handle_ReadMeasurementMode(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readMeasurementModePatterns))
            {
               c.ReadMeasurementMode(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] setMeasurementModePatterns = setPatterns("measurementMode");
      private static bool handle_SetMeasurementMode(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            foreach (string pattern in setMeasurementModePatterns)
            {
               // Modes 1 to 3 pass through. An argument of 0 or 4 does not match, so the command
               // falls through to an unknown-command result.
               string fullPattern = pattern.Replace("$", "([1-3])$");
               Match match = Regex.Match(stringRep, fullPattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
               if (match.Success)
               {
                  byte newSetting = byte.Parse(match.Groups[1].ToString());
                  c.SetMeasurementMode(msg, newSetting);
                  return true;
               }
            }
         }

         return false;
      }

      /// <summary>
      /// Yields "^readrunningtime$" and "^getrunningtime$".
      /// </summary>
      private static string[] readRunningTimePatterns = readPatterns("runningTime");
      private static bool handle_ReadRunningTime(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readRunningTimePatterns))
            {
               c.ReadRunningTime(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// A single name gives exactly two patterns, "^readvolt$" and "^getvolt$".
      /// </summary>
      private static string[] readVoltPatterns = readPatterns("Volt");
      private static bool handle_ReadVolt(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readVoltPatterns))
            {
               c.ReadVolt(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Because the patterns are anchored, "getCurr" here never catches "getCurrDemand" or
      /// "getCurrSysPosPwrDemand"; those have their own handlers, whatever their position in In.
      /// </summary>
      private static string[] readCurrentPatterns = readPatterns("Current", "Curr");
      private static bool handle_ReadCurrent(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readCurrentPatterns))
            {
               c.ReadCurrent(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readActivePowerPatterns = readPatterns("ActivePower", "ActivePwr");
      private static bool handle_ReadActivePower(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readActivePowerPatterns))
            {
               c.ReadActivePower(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readApparentPowerPatterns = readPatterns("ApparentPower", "ApparentPwr");
      private static bool handle_ReadApparentPower(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readApparentPowerPatterns))
            {
               c.ReadApparentPower(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readReactivePowerPatterns = readPatterns("ReactivePower", "ReactivePwr");
      private static bool handle_ReadReactivePower(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readReactivePowerPatterns))
            {
               c.ReadReactivePower(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readPowerFactorPatterns = readPatterns("PowerFactor", "PwrFactor");
      private static bool handle_ReadPowerFactor(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readPowerFactorPatterns))
            {
               c.ReadPowerFactor(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readPhaseAnglePatterns = readPatterns("PhaseAngle");
      private static bool handle_ReadPhaseAngle(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readPhaseAnglePatterns))
            {
               c.ReadPhaseAngle(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Both "getFreq" and "getFrequency" are accepted, each in its "read" form too.
      /// </summary>
      private static string[] readFrequencyPatterns = readPatterns("Frequency", "Freq");
      private static bool handle_ReadFrequency(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readFrequencyPatterns))
            {
               c.ReadFrequency(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readImportActiveEnergyPatterns = readPatterns("ImportActiveEnergy");
      private static bool handle_ReadImportActiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readImportActiveEnergyPatterns))
            {
               c.ReadImportActiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readExportActiveEnergyPatterns = readPatterns("ExportActiveEnergy");
      private static bool handle_ReadExportActiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readExportActiveEnergyPatterns))
            {
               c.ReadExportActiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readImportReactiveEnergyPatterns = readPatterns("ImportReactiveEnergy");
      private static bool handle_ReadImportReactiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readImportReactiveEnergyPatterns))
            {
               c.ReadImportReactiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readExportReactiveEnergyPatterns = readPatterns("ExportReactiveEnergy");
      private static bool handle_ReadExportReactiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readExportReactiveEnergyPatterns))
            {
               c.ReadExportReactiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// The help lists only the short form "getTotalSysPwrDemand", but all four spellings match
      /// here.
      /// </summary>
      private static string[] readTotalSystemPowerDemandPatterns = readPatterns("TotalSystemPowerDemand", "TotalSysPwrDemand");
      private static bool handle_ReadTotalSystemPowerDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readTotalSystemPowerDemandPatterns))
            {
               c.ReadTotalSystemPowerDemand(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// The long and short names differ in two words ("Maximum" and "System"), so a mixed spelling
      /// such as "getMaxTotalSystemPowerDemand" matches neither.
      /// </summary>
      private static string[] readMaximumTotalSystemPowerDemandPatterns = readPatterns("MaximumTotalSystemPowerDemand", "MaxTotalSysPwrDemand");
      private static bool handle_ReadMaximumTotalSystemPowerDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readMaximumTotalSystemPowerDemandPatterns))
            {
               c.ReadMaximumTotalSystemPowerDemand(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readCurrentSystemPositivePowerDemandPatterns = readPatterns("CurrentSystemPositivePowerDemand", "CurrSysPosPwrDemand");
      private static bool handle_ReadCurrentSystemPositivePowerDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readCurrentSystemPositivePowerDemandPatterns))
            {
               c.ReadCurrentSystemPositivePowerDemand(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readMaximumSystemPositivePowerDemandPatterns = readPatterns("MaximumSystemPositivePowerDemand", "MaxSysPosPwrDemand");
      private static bool handle_ReadMaximumSystemPositivePowerDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readMaximumSystemPositivePowerDemandPatterns))
            {
               c.ReadMaximumSystemPositivePowerDemand(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// The help text calls this "reserve" power demand, but the accepted command names use
      /// "Reverse".
      /// </summary>
      private static string[] readCurrentSystemReversePowerDemandPatterns = readPatterns("CurrentSystemReversePowerDemand", "CurrSysReversePwrDemand");
      private static bool handle_ReadCurrentSystemReversePowerDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readCurrentSystemReversePowerDemandPatterns))
            {
               c.ReadCurrentSystemReversePowerDemand(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readMaximumSystemReversePowerDemandPatterns = readPatterns("MaximumSystemReversePowerDemand", "MaxSysReversePwrDemand");
      private static bool handle_ReadMaximumSystemReversePowerDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readMaximumSystemReversePowerDemandPatterns))
            {
               c.ReadMaximumSystemReversePowerDemand(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readCurrentDemandPatterns = readPatterns("CurrentDemand", "CurrDemand");
      private static bool handle_ReadCurrentDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readCurrentDemandPatterns))
            {
               c.ReadCurrentDemand(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readMaximumCurrentDemandPatterns = readPatterns("MaximumCurrentDemand", "MaxCurrDemand");
      private static bool handle_ReadMaximumCurrentDemand(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readMaximumCurrentDemandPatterns))
            {
               c.ReadMaximumCurrentDemand(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readTotalActiveEnergyPatterns = readPatterns("TotalActiveEnergy");
      private static bool handle_ReadTotalActiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readTotalActiveEnergyPatterns))
            {
               c.ReadTotalActiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readTotalReactiveEnergyPatterns = readPatterns("TotalReactiveEnergy");
      private static bool handle_ReadTotalReactiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readTotalReactiveEnergyPatterns))
            {
               c.ReadTotalReactiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Yields four strings, from "readcurrentresettabletotalactiveenergy" to
      /// "getcurrresettabletotalactiveenergy".
      /// </summary>
      private static string[] readCurrentResettableTotalActiveEnergyPatterns = readPatterns("CurrentResettableTotalActiveEnergy", "CurrResettableTotalActiveEnergy");
      private static bool handle_ReadCurrentResettableTotalActiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readCurrentResettableTotalActiveEnergyPatterns))
            {
               c.ReadCurrentResettableTotalActiveEnergy(msg);
               return true;
            }
         }

         return false;
      }

      private static string[] readCurrentResettableTotalReactiveEnergyPatterns = readPatterns("CurrentResettableTotalReactiveEnergy", "CurrResettableTotalReactiveEnergy");
      /// <summary>
      /// A string matching these patterns would still be accepted if this handler were moved
      /// elsewhere in In, since no other handler's patterns overlap with its own.
      /// </summary>
      private static bool handle_ReadCurrentResettableTotalReactiveEnergy(IOzMH_ElectricityMeter c, string stringRep, OzMessage msg)
      {
         lock (c)
         {
            if (isMatch(stringRep, readCurrentResettableTotalReactiveEnergyPatterns))
            {
               c.ReadCurrentResettableTotalReactiveEnergy(msg);
               return true;
            }
         }

         return false;
      }
   }
}
