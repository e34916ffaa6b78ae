namespace Ozeki.Common
{
    /// <summary>
    /// Members are numbered from 0 in the order listed; inserting one in the middle shifts every
    /// value after it.
    /// </summary>
    public enum H264_Rate_Control_Method
	{
		H264_RCM_QUANT = 0, //Quantitative feedback mode, quantization parameter is calculated based on the actual bitrate
		H264_RCM_CBR,		//Constant bit rate control mode
		H264_RCM_VBR,		//Average bitrate control mode
		H264_RCM_DEBUG,		//Constant quantization parameter control
		H264_RCM_CBR_SLICE,	//Constant bit rate control mode with resolution restrictions aimed at high resolution IP cameras
		H264_RCM_VBR_SLICE,	//Average bit rate control mode with resolution restrictions aimed at high resolution IP cameras
	}
}
