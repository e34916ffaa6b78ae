namespace Ozeki
{
	/// <summary>
	/// Marks a chat connection that can stand in a chat account's friend list.
	/// </summary>
	public interface IOzChatFriendListMember
	{
	}
}
