/*
 * Registers the media library's numbered log messages with LogManager, pairing each code with a
 * log level and a message template. A static flag makes repeat calls return at once. The audio,
 * video and MPEG4 sources register their own codes first, then this class registers its own.
 */
using System;
using Ozeki.Common;

namespace Ozeki.Media
{
    /// <summary>
    /// List of available methods to register different types of logs
    /// </summary>
    public static class MediaLogSource
    {
        /// <summary>
        /// Shared by every caller of the static class. It stays false until one call to
        /// RegisterLogCodes has run to its end.
        /// </summary>
        static bool registered;

        /// <summary>
        /// Methods to register logs
        /// </summary>
        public static void RegisterLogCodes()
        {
            if (registered)
            {
                return;
            }

            // The nested sources are called before any code here, and only on a pass that gets
            // past the guard, so repeat calls skip them too.
            AudioLogSource.RegisterLogCodes();
            VideoLogSource.RegisterLogCodes();
            MPEG4LogSource.RegisterLogCodes();

            // 55507 is registered ahead of the audio block, yet by the range notes below it falls
            // in the video range. Its template is a bare {0}, so the caller's text becomes the
            // whole message, and the Debug level comes from the code alone.
            LogManager.RegisterLogMessage(LogLevel.Debug, 55507, "{0}");
            
            // 55000-55499 reserved for Audio
            LogManager.RegisterLogMessage(LogLevel.Information, 55000, "Audio connection created. Source:{0}, SourceID:{1}, SourceFormat:{2}, Dest:{3}, DestID:{4}, DestFormat:{5}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 55001, "No conversion required");
            LogManager.RegisterLogMessage(LogLevel.Debug, 55002, "Converter created. Type:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 55004, "Cannot create converter. Type:{0}");
            // Codes are not registered in numeric order: 55003 follows 55004 here, and the same
            // happens with 56017/56018 and 56031/56032. Search the whole method for a number
            // before using it.
            LogManager.RegisterLogMessage(LogLevel.Warning, 55003, "A different type of converter created. Excepted:{0}, Created:{1}");
            LogManager.RegisterLogMessage(LogLevel.Information, 55005, "Connection closed");
            // The numbered placeholders set how many values a caller passes: two here, a name and
            // an id, and six for 55000.
            LogManager.RegisterLogMessage(LogLevel.Error, 55006, "Cannot connect audio handlers, source is null. Destination:{0} ({1})");
            LogManager.RegisterLogMessage(LogLevel.Error, 55007, "Cannot connect audio handlers, destination is null. Destination:{0} ({1})");
            LogManager.RegisterLogMessage(LogLevel.Error, 55008, "Only one source can be connected to the specified destination. Source:{0} ({1}), Destination:{2} ({3})");
            LogManager.RegisterLogMessage(LogLevel.Error, 55009, "Cannot connect media handlers. SourceType:{0}, DestinationType:{1}");


            //55500-55599 reserved for Video
            LogManager.RegisterLogMessage(LogLevel.Information, 55500, "Video connection created. Source:{0}, SourceID:{1}, Dest:{2}, DestID:{3}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 55501, "Video formats reinitialized: {0}");

            // The conference messages 55502 to 55505 sit in the video range next to the video
            // connection codes, so new video codes must skip past them.
            LogManager.RegisterLogMessage(LogLevel.Information, 55502, "Conference room created");
            LogManager.RegisterLogMessage(LogLevel.Warning, 55503, "Call is already participating in this conference. CallID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 55504, "Conferencing started");
            LogManager.RegisterLogMessage(LogLevel.Information, 55505, "Conferencing stopped");

            // 56000-56499 reserved for Voice Phone
            LogManager.RegisterLogMessage(LogLevel.Information, 56000, "Created");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56001, "Closing");
            LogManager.RegisterLogMessage(LogLevel.Information, 56002, "Closed");

            LogManager.RegisterLogMessage(LogLevel.Information, 56025, "Streaming started");
            LogManager.RegisterLogMessage(LogLevel.Information, 56026, "Streaming stopped");

            LogManager.RegisterLogMessage(LogLevel.Debug, 56003, "Media type added to supported format list. Type:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56004, "Media type removed from the supported format list. Type:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56005, "Supported formats changed. Formats:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56006, "Call formats updated. Formats:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56007, "Updating call inbound media types");

            LogManager.RegisterLogMessage(LogLevel.Information, 56008, "Attached to call. CallID:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56009, "Detached from call");

            LogManager.RegisterLogMessage(LogLevel.Information, 56010, "Detection started");
            LogManager.RegisterLogMessage(LogLevel.Information, 56011, "Detection stopped");
            LogManager.RegisterLogMessage(LogLevel.Information, 56012, "Detection completed. Result:{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56013, "{0}");
            // 56013, 56014 and 56015 share the bare {0} template and differ only in level. A
            // caller sets the severity of a free-text message by the code it picks, and 56014 is
            // the Critical one.
            LogManager.RegisterLogMessage(LogLevel.Critical, 56014, "{0}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56015, "{0}");

            LogManager.RegisterLogMessage(LogLevel.Information, 56016, "AEC - Status changed. Enabled:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56018, "AEC - Echo delay changed. Value:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56017, "AEC - Echo source changed. HandlerID:{0}");

            LogManager.RegisterLogMessage(LogLevel.Information, 56019, "AGC - Status changed. Enabled:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56020, "AGC - Gain speed changed. Value:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56021, "AGC - Max Gain changed. Value:{0}");

            LogManager.RegisterLogMessage(LogLevel.Information, 56022, "Noise Reduction Level changed. Value:{0}");


            LogManager.RegisterLogMessage(LogLevel.Information, 56027, "Speech engine changed. Name:{0}");
            LogManager.RegisterLogMessage(LogLevel.Error, 56028, "Could not change speech engine changed. Name:{0}, Ex:{1}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 56029, "Could not close speech engine. Ex:{0}");
            LogManager.RegisterLogMessage(LogLevel.Information, 56030, "Word recognized:{0}");

            LogManager.RegisterLogMessage(LogLevel.Information, 56032, "Minimum word detection interval changed. Value:{0} ms");
            LogManager.RegisterLogMessage(LogLevel.Information, 56031, "Maximum word detection interval changed. Value:{0} ms");

            LogManager.RegisterLogMessage(LogLevel.Information, 56023, "{0} channel initialized");
            LogManager.RegisterLogMessage(LogLevel.Information, 56024, "Created. FileName: {0}, AudioChannelID:{1}, VideoChannelID:{2}");

            // 56034 to 56040 trace the choice of a video format between a sender and its
            // receivers. 56035 and 56040 are Warnings and the rest are Debug.
            LogManager.RegisterLogMessage(LogLevel.Debug, 56034, "Selecting video formats for source {0}, source format {1}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 56035, "Receiver handler {0} has no supported format");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56036, "Receiver {0} prefers format: {1}. {2}");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56037, "Receiver {0} supports direct source format");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56038, "Connection with sender {0} will use {1} formats");
            LogManager.RegisterLogMessage(LogLevel.Debug, 56039, "Found best format for receiver {0}: {1}");
            LogManager.RegisterLogMessage(LogLevel.Warning, 56040, "Receiver {0} has no best format");

            // Set only after every call above has returned. If a registration throws, the flag
            // stays false and the next call replays the whole list, nested sources included.
            registered = true;
        }
    }
}
