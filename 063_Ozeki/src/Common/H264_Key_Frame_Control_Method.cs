namespace Ozeki.Common
{
    /// <summary>
    /// The values are matched by number, so the order must not change.
    /// </summary>
    public enum H264_Key_Frame_Control_Method
	{
		H264_KFCM_AUTO = 0,	//Key frame generation is controlled by Ozeki API
		H264_KFCM_INTERVAL	//Key frame generation is controlled by user  
    }
}
