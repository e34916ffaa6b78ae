using System;
using System.Runtime.Serialization;

namespace Ozeki
{
    #region Attributes
    ///<summary>
    ///Video connection
    ///<para>Create Video connections with your camera.</para>
    ///</summary>
    #endregion

    [Serializable]
    [OzA_NiceTypeName("Video connection", ShortName = "Video")]
    [OzA_Description("Create Video connections with your camera.")]
    [OzA_Icon("Camera_TypeIcon.svg")]
    [DataContract(Name = "OzC_Video", Namespace = "Ozeki")]
    public class OzC_Video : OzC_Chat 
    {
        #region Constructor
        ///<summary>
        ///Constructor
        ///</summary>
        #endregion
        public OzC_Video()         
            : base()           
        {            
        }
    }
}
