/*
 * Supplies a sample OzML script for reading voicemail, along with its description and the command
 * types it uses. The script is a repeating one-digit menu: key 1 walks through the new messages
 * and key 2 through the old ones.
 */
using Ozeki.OzML.Commands;

namespace Ozeki.OzML.Examples;

[OzA_NiceTypeName("Listen to voice messages")]
class OzMLExample_ListenToVoiceMessages : OzApi_Example
{
    /// <summary>
    /// Prose shown next to the sample, walking through the script below step by step.
    /// </summary>
    public override string Description
    {
        get
        {
            return "This example show you how to listen to both new and old voicemail messages. " +
                   "At first it speaks the three senteces between 'InitialCommands' nodes repeatedly with 5 seconds delay and scans the pressed numbers at the same time. " +
                   "By pressing number 1, the system will go through your 'voicemail' array using the ForEach loop and it will play the voice messages then move them into the old messages' folder. " +
                   "By pressing number 2, the system will play the old voicemail messages. " +
                   "In this case, you can delete the readed one by pressing number 3.";
        }
    }

    /// <summary>
    /// Command types the sample is built from, listed alongside it.
    /// </summary>
    public override List<Type> CommandTypes
    {
        get
        {
            return new List<Type>
            {
                typeof(OzApi_Command_UserInput),
                typeof(OzApi_Command_Foreach),
                typeof(OzApi_Command_Speak),
                typeof(OzApi_Command_Play),
                typeof(OzApi_Command_MoveFile),
                typeof(OzApi_Command_DeleteFile),
            };
        }
    }

    public override string Example
    {
        get
        {
            // The outer UserInput repeats its InitialCommands until a digit arrives. Under key 1,
            // each new message is announced from $item.date and $item.from, played, and then moved
            // into $oldmessagepath so it does not come up as new again. Under key 2, each old
            // message is played and followed by a nested three-second prompt in which key 3
            // deletes it. The Speak after each ForEach runs once that loop ends.
            return @"<Response>
    <UserInput repeat='true' digits='1'>
        <InitialCommands>
            <Speak>This is the voicemail of user $username.</Speak>
            <Speak>To listen to your new messages, press 1.</Speak>
            <Speak>To listen to your old messages, press 2.</Speak>
            <Delay>5</Delay>
        </InitialCommands>
        <Inputs>
            <Input key='1'>
                <ForEach source='voicemails'>
                    <Speak>This voicemail has been recorded at $item.date from $item.from.</Speak>
                    <Play>$item.message</Play>
                    <MoveFile SourceFile='$item.message' TargetDirectory='$oldmessagepath'></MoveFile>
                </ForEach>
                <Speak>You have no new messages.</Speak>
            </Input>
            <Input key='2'>
              <ForEach source='oldvoicemails'>
                    <Speak>This voicemail has been recorded at $item.date from $item.from.</Speak>
                    <Play>$item.message</Play>
                    <UserInput digits='1' timeout='3'>
                        <InitialCommands>
                            <Speak>To delete this message, press 3.</Speak>
                        </InitialCommands>
                        <Inputs>
                            <Input key='3'>
                               <DeleteFile>$item.message</DeleteFile>
                            </Input>
                        </Inputs>
                    </UserInput>
                </ForEach>
                <Speak>End of old messages.</Speak>
            </Input>
        </Inputs>
    </UserInput>
</Response>";
        }
    }


}
