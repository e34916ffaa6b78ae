/*
 * Stores video frames as packets in an MdatFile and reads them back in the same layout. Each
 * packet starts a new block with a 4-byte timestamp. It then appends the codec type, width and
 * height as 4-byte ints, the max frame rate as an 8-byte double, and finally the frame bytes. The
 * fields carry no tags, so reading must consume them in exactly this order.
 */
using System;
using System.IO;
using System.Text;

namespace Ozeki.Media
{
    class VideoMdatFile : MdatFile
    {
        #region Constructors
        public VideoMdatFile(Stream stream, MdatFile.Operation operation) : base(stream, operation) 
        {
        }
        public VideoMdatFile(string path, MdatFile.Operation operation) : base(path, operation)
        {

        }
        #endregion

        #region Methods  

        #region Write Methods
        /// <summary>
        /// Numbers go through BitConverter, so they are stored in the machine's byte order and read
        /// back the same way.
        /// </summary>
        internal void WriteVideoPacket(VideoData videoData, uint timeStamp)
        {

            //write videoData's timestamp
            var bytes = BitConverter.GetBytes(timeStamp);
            WriteToNextBlock(bytes);

            //write videoData's Format
            WriteInt((int)videoData.Format.CodecType);
            WriteInt(videoData.Format.Width);
            WriteInt(videoData.Format.Height);
            WriteDouble(videoData.Format.MaxFramerate);

            //write videoData's raw data
            AppendToCurrentBlock(videoData.Data);
        }
        #endregion

        #region Read Methods

        internal VideoData ReadVideoPacket()
        {

            //read videoData's timestamp
            var bytes = ReadFromNextBlock(4);
            // A null block means there is no further packet, and the caller gets null.
            if(bytes ==null)
            {
                return null;
            }
            var timestamp = BitConverter.ToUInt32(bytes, 0);

            //read videoData's format
            int codecType = ReadNextInt();
            int width = ReadNextInt();
            int height = ReadNextInt();
            double maxFramerate = ReadNextDouble();
            // The pixel format is not stored in the packet, so every frame read back is labelled
            // 24-bit RGB.
            VideoFormat format = new VideoFormat((VideoType)codecType, maxFramerate, new OzResolution(width, height), OzPixelFormat.Format24bppRgb);

            //read videoData's raw data
            var dat = ReadFromCurrentBlock(0);

            //return videoData
            return new VideoData(format, dat, timestamp);
        }

        private double ReadNextDouble()
        {
            return BitConverter.ToDouble(ReadFromCurrentBlock(8), 0);
        }

        private int ReadNextInt()
        {
            return BitConverter.ToInt32(ReadFromCurrentBlock(4), 0);
        }

        #endregion

        #region Other Methods
        private void WriteInt(int number)
        {
            AppendToCurrentBlock(BitConverter.GetBytes(number));
        }

        private void WriteDouble(double number)
        {
            AppendToCurrentBlock(BitConverter.GetBytes(number));
        }
        #endregion

        #endregion
    }
}
