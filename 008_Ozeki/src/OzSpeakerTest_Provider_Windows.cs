namespace Ozeki
{
    /// <summary>
    /// A Speaker test provider 
    /// </summary>
    public class OzSpeakerTest_Provider_Windows : OzSpeakerTest_Provider
    {
        public new static void TakeOver()
        {
            // Replaces the shared provider so speaker tests get the Windows dialog with text to
            // speech.
            OzSpeakerTest_Provider.SetInstance(new OzSpeakerTest_Provider_Windows());
        }

        /// <summary>
        /// Get a GPC for the speaker test.
        /// </summary>
        /// <param name="speaker"></param>
        /// <returns></returns>
        public override OzGPC GetTestGPC(IOzSpeakerAudioQueue_Handler speaker)
        {
            return new OzGPC_Speaker_Test(speaker);
        }
    }
}
