/*
 * Whether a link is awaited from the remote side or created outgoing locally.
 */
namespace Ozeki
{
    public enum OzLinkCreationMode
    {
        [OzA_NiceTypeName("Wait for incoming link")]
        waitForIncoming,

        [OzA_NiceTypeName("Create outgoing link")]
        createOutgoing
    }
}
