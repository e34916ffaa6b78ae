using System;using Ozeki;using System.Collections.Generic;

namespace Ozeki
{ public static class OzChatClient_InputProvider_File{ public static IOzInputProvider CreateFileUploadClip(OzGPC_Conversation conversation){return new OzGPC_FileUploadClip(conversation.MySelf, conversation, conversation.TextEditor.ID);}}}
