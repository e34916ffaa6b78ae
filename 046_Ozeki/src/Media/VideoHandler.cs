using System;
using System.Collections.Generic;
using Ozeki.Common;
using System.Linq;
#pragma warning disable 67

namespace Ozeki.Media
{
    /// <summary>
    /// Can handle both video sender and receiver tasks
    /// </summary>
    public abstract class VideoHandler : DisposableClass, IVideoSender, IMediaSender<VideoData, VideoFormat>, IVideoReceiver, IMediaReceiver<VideoData, VideoFormat>
    {
        /// <summary>
        /// Method to process incoming video data, implemented in subclasses
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="data"></param>
        public abstract void OnDataReceived(object sender, VideoData data);

        /// <summary>
        /// Constructor of VideoHandler
        /// </summary>
        protected VideoHandler()
        {
            // Every handler starts out accepting only uncompressed video, so a subclass that takes
            // encoded frames has to call SetSupportedFormats again.
            VideoFormat supportedFormat = new VideoFormat(VideoType.Uncompressed);
            // This runs from the base constructor, so ReceiveFormatsChanged has no subscribers yet
            // and this first assignment raises nothing.
            SetSupportedFormats(supportedFormat);
        }

        /// <summary>
        /// Event to show, that media data is sent, and can be processeed by any receiver
        /// </summary>
        public event EventHandler<VideoData> MediaDataSent;

        /// <summary>
        /// Overridable Method to implement its behavior in MediaHandlers
        /// </summary>
        /// <param name="formats"></param>
        public virtual void SetPreferredSendFormats(List<VideoFormat> formats)
        {

        }

        /// <summary>
        /// Method to show sender to which receiver is connected
        /// </summary>
        /// <param name="receiver"></param>
        void IVideoSender.ReceiverConnected(IVideoReceiver receiver)
        {
            // The explicit interface members forward to protected virtual hooks, so subclasses
            // override the hooks and never reimplement the interface.
            ReceiverConnected(receiver);
        }

        /// <summary>
        /// Method to show sender from which receiver is disconnected
        /// </summary>
        /// <param name="receiver"></param>
        void IVideoSender.ReceiverDisconnected(IVideoReceiver receiver)
        {
            ReceiverDisconnected(receiver);
        }

        /// <summary>
        /// List of supported format to receive data
        /// </summary>
        public List<VideoFormat> ReceiveFormats { get; private set; }

        /// <summary>
        /// Event to show, that supported format for receive data has changed
        /// </summary>
        public event EventHandler ReceiveFormatsChanged;

        /// <summary>
        /// Method to show receiver to which sender is connected
        /// </summary>
        /// <param name="sender"></param>
        void IVideoReceiver.SenderConnected(IVideoSender sender)
        {
            SenderConnected(sender);
        }

        /// <summary>
        /// Method to show receiver from which sender is disconnected
        /// </summary>
        /// <param name="sender"></param>
        void IVideoReceiver.SenderDisconnected(IVideoSender sender)
        {
            SenderDisconnected(sender);
        }

        
        /// <summary>
        /// Method to transfer data to connected receivers
        /// </summary>
        /// <param name="data"></param>
        protected void SendData(VideoData data)
        {
            // With no subscriber the frame is silently dropped, and SendData never throws for a
            // missing receiver.
            MediaDataSent?.Invoke(this, data);
        }

        /// <summary>
        /// Method to set supported video formats 
        /// </summary>
        /// <param name="formats"></param>
        protected void SetSupportedFormats(params VideoFormat[] formats)
        {
            // The params array is copied into a new list, so a caller that changes its array
            // afterwards does not alter ReceiveFormats.
            ReceiveFormats = formats.ToList();
            
            // Raised on every call, even when the new list equals the old one.
            ReceiveFormatsChanged?.Invoke(this, EventArgs.Empty);
        }

       
        /// <summary>
        /// OverridableMethod to implement its behavior in subclasses
        /// </summary>
        /// <param name="sender"></param>
        protected virtual void SenderConnected(IVideoSender sender)
        {

        }

        /// <summary>
        /// OverridableMethod to implement its behavior in subclasses
        /// </summary>
        /// <param name="sender"></param>
        protected virtual void SenderDisconnected(IVideoSender sender)
        {

        }

        /// <summary>
        /// OverridableMethod to implement its behavior in subclasses
        /// </summary>
        /// <param name="receiver"></param>
        protected virtual void ReceiverConnected(IVideoReceiver receiver)
        {

        }

        /// <summary>
        /// OverridableMethod to implement its behavior in subclasses
        /// </summary>
        /// <param name="receiver"></param>
        protected virtual void ReceiverDisconnected(IVideoReceiver receiver)
        {

        }

        /// <summary>
        /// Method to return the list of all supported formats by default
        /// </summary>
        /// <returns></returns>
        protected VideoFormat[] GetAllFormats()
        {
            // A new array is built on each call, so callers may change it without affecting other
            // handlers.
            VideoFormat[] defaultFormats =
                new VideoFormat[]
                {
                    new VideoFormat(VideoType.H264), 
                    new VideoFormat(VideoType.H263_plus), 
                    new VideoFormat(VideoType.H263), 
                    new VideoFormat(VideoType.MPEG4)
                };
            
            return defaultFormats;
        }
    }
}
