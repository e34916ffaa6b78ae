/*
 * Quick-send item that carries an audio file and a list of recipients.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ozeki
{
    [DataContract(Name = "OzVoIPQuickStart", Namespace = "Ozeki")]
    [OzA_NiceTypeName("Audio file", ShortName = "Audio")]
    [OzA_Icon("OzAudioFile.svg", Mini16x16 = "OzAudioFileMini.png")]
    public class OzVoIPQuickStart : OzQuickMessage<OzAudioFile>
    {
        public OzVoIPQuickStart()
        {
        }

        #region Form

        /// <summary>
        /// The override exists to attach serialization and form attributes: the recipients appear
        /// first in the Audio group on the General tab, in an address list editor that gets one
        /// empty string as its init parameter.
        /// </summary>
        [DataMember]
        [OzA_Form("To", Type = typeof(OzGPC_AddressListEditor), Label = "To", LabelPosition = OzA.LabelPosition.Before, InitParameters = new object[] { string.Empty },
            TabPage = "General", GroupBox = "Audio", Order = 0)]
        public override List<string> Recipients { get; set; }

        #endregion Form

    }
}
