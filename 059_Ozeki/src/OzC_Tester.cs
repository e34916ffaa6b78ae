/*
 * A minimal tester component. Connecting and disconnecting report success at once, with no
 * transport behind them. Every incoming delivery task is accepted, file logging is off and the
 * default cleanup policy is set to CleanupAfter. CreatePowers adds four powers on top of the base
 * set and caps the messaging window at 20.
 */
using System;
using System.Runtime.Serialization;
namespace Ozeki
{
    [Serializable]
    [OzA_NiceTypeName("Tester")]
    [OzA_Description("A tester can be used to test the capacity of the system.")]
    [OzA_TypeDescription(BaseType = true)]
    [OzA_Icon("User_TypeIcon.svg")]
    [DataContract(Name = "OzC_Tester", Namespace="Ozeki")]
    [OzA_FormHeader(DescriptionLabel = "Please specify the test details.", DisplayStyle = OzFormStyle.FullForm, ButtonType=OzButtonSet.None)] 
    public class OzC_Tester : OzC
    {
        public override String CreateName(Type t)
        {
            return OzManagedItem_NameMaker.CreateNameByType(t, this);
        }

        protected override bool IsLogToFile()
        {
            return false;
        }

        public override OzPersistanceType IsPersistent()
        {
            return base.IsPersistent();
        }


        protected override void CreateDefaultConfig()
        {
            base.CreateDefaultConfig();

            Config.Cleanup.CleanupPolicy = OzCleanupModeType.CleanupAfter;

        }


        protected override void PerformConnect()
        {            
            base.CallOnConnected();
        }

        protected override void PerformDisconnect()
        {
            base.CallOnDisconnected();
        }

        #region IOzSMSApplicationEngine

        /// <summary>
        /// Every task is accepted without looking at it.
        /// </summary>
        public override OzProcResult In(OzMessageDeliveryTask task)
        {
            return OzProcResult.Accepted;
        }

        #endregion

        protected override void CreatePowers()
        {
            base.CreatePowers();
            this.CreatePower(typeof(OzPowerMessaging_MPM));
            this.CreatePower(typeof(OzPowerMessaging_Odometer));
            this.CreatePower(typeof(OzPowerMessaging_SourcesDestinations));
            this.CreatePower(typeof(OzPowerEventLog));            
            // Msg is checked because it can be null at this point; the window size is set only
            // when it exists.
            if (Msg != null)
                Msg.WindowSize = 20;
        }

        protected override void PerformInitLoadedOrCreated(OzCreateAction createAction)
        {
            // The batch size is 20 for both loaded and newly created components, because
            // createAction is never examined.
            BatchSize = 20;
        }

    }
}
