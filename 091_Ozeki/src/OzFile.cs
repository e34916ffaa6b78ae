/*
 * Base for file access. Apart from the constructor, logging and the size formatter, every member
 * is virtual and does nothing: success calls return true, reads return empty, and ReadLines
 * returns null, for subclasses to override. Log sends messages to OzLogger under
 * ZenbeNex.LogSourceFileManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace Ozeki
{
    public class OzFile : OzItem
    {
        private const Int16 bytes = 1024;
        private static readonly String[] Sizes = { "Bytes", "KB", "MB", "GB", "TB", "PB" };

        public String Filename { get; private set; }

        public OzFile(string filename)
        {
            Filename = filename;
        }

        public void Log(LogLevel logLevel, string logMessage)
        {
            OzLogger.Log(ZenbeNex.LogSourceFileManager, logLevel, logMessage);
        }

        public virtual bool OpenForAppend()
        {
            return true;
        }

        public virtual bool Create()
        {
            return true;
        }

        public virtual bool Close()
        {
            return true;
        }
        public virtual bool Delete()
        {
            return true;
        }

        public virtual string ReadToEnd()
        {
            return string.Empty;
        }

        public virtual List<string> ReadLines()
        {
            return null;
        }

        public virtual string ReadTail(int byteCount)
        {
            return string.Empty;
        }

        public virtual bool Write(string s)
        {
            return true;
        }

        public virtual bool Append(string s, bool addnewline=false)
        {
            return true;
        }

        public virtual bool AppendLine(string s)
        {
            return true;
        }

        public static String GetSizeString(long sizeInBytes)
        {
            if (sizeInBytes <= 0)
                return "0 " + Sizes[0];
            // The floor of the base-1024 logarithm picks the unit. For 1536 bytes, i is 1, so the
            // result is 1.5 KB after rounding to one decimal place.
            int i = (Int32)Math.Floor(Math.Log(sizeInBytes) / Math.Log(bytes));
            return Math.Round(sizeInBytes / Math.Pow(bytes, i), 1) + " " + Sizes[i];
        }
    }
}
