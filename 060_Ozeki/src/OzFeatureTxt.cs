/*
 * Feature singleton that registers the text-file and extended FTP-to-SMS application types and
 * requires the background and communication features first; Loader_Txt hands its Instance to
 * OzFeatureManager.
 */
namespace Ozeki
{
   [OzA_NiceTypeName("Txt")]
   public class OzFeatureTxt : OzFeature
   {
      private static OzFeatureTxt _instance;
      private static readonly object _sync = new object();

      /// <summary>
      /// Each application type is registered under both IOzSMSApplication and OzC_Application, so
      /// both selectors can offer it.
      /// </summary>
      protected override void DoRegisterTypes()
      {
         registerTxtFiles();

         registerFtpToSMSExtended();
      }

      private void registerTxtFiles()
      {
         OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_TxtFiles));
         OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_TxtFiles));
      }

      private void registerFtpToSMSExtended()
      {
         OzTypeSelector_Reg<IOzSMSApplication>.RegisterType(typeof(OzC_FtpToSMSExtended));
         OzTypeSelector_Reg<OzC_Application>.RegisterType(typeof(OzC_FtpToSMSExtended));
      }

      protected override OzFeature[] DoGetDependencies()
      {
         return new OzFeature[] {
            OzFeatureBackground.Instance,
            OzFeatureCommunication.Instance
         };
      }

      public static OzFeatureTxt Instance
      {
         get
         {
            // The fast path skips the lock once the instance exists; the second check inside the
            // lock stops two racing threads from each building one.
            if (_instance != null) return _instance;
            lock (_sync)
            {
               if (_instance != null) return _instance;

               _instance = new OzFeatureTxt();
               return _instance;
            }
         }
      }

      protected OzFeatureTxt()
      {
      }
   }
}
