/*
 * Logs an account onto the chat client registered for its domain and hands back the user's private
 * key and nickname or full name. When login fails with a "User not found" message and registration
 * is enabled, it registers the user on the server and retries the login once.
 */
using System;

namespace Ozeki
{
    public partial class OzChatNetwork
    {

        private bool login(OzChatAccount account, out string privateKey, out string nickname, out string errorMessage)
        {
            privateKey = null;
            nickname = null;
            
            if (!ChatClients.TryGetValue(account.Domain, out OzChatClientSimple client)) {
                errorMessage = "Could not find chat client";
                return false;
            }

            var user = client.CreateUser(account.Name, account.Password);
            // The user is stored before logging in so later calls through getChatClientAndUser
            // find this object. It replaces any user left from an earlier login.
            account.StateObjects.AddOrUpdate(ChatClientUser, user, (key, oldvalue) => { return user; });

            if (!client.Login(user, out errorMessage)) {
                // Any other login failure, a failed registration, or a failed second login returns
                // false with that step's error text.
                if (!errorMessage.StartsWith("User not found")) {
                    return false;
                }

                if (client.RegistrationDisabled) {
                    return false;
                }

                // try to register
                if (!tryToRegisterUser(client, account.Name, account.Password, out errorMessage)) {
                    return false;
                }

                // and try to login again
                if (!client.Login(user, out errorMessage)) {
                    return false;
                }
            }// if login error

            privateKey = user.PrivateKey;
            nickname = user.NickOrFullName;

            return true;
        }

        private bool tryToRegisterUser(OzChatClientSimple client, string username, string password, out string errorMessage)
        {
            OzChatUser user = new OzChatUser();
            user.UserName = username;
            user.Password = password;
            // The full name comes from the username part with dots turned into spaces, then passed
            // through UcFirst; "anna.lee" becomes "anna lee" before capitalizing.
            user.FullName = CyneTraStrings.UcFirst(CyneTraStrings.GetUsername(username).Replace(".", " "));
            if (!client.Register(user, out errorMessage)) {
                return false;
            }

            return true;
        }
    }
}
