namespace Ozeki.OzML.Notifications
{
    /// <summary>
    /// Sent when the SQL command is called.
    /// </summary>
    [OzA_Api_NotificationDescription("SQL", "Sent when the SQL command is called.", OzApi_CommandCategory.Misc)]
    public class SQLNotification : OzApi_CommandResultNotification
    {
        public const string NotificationType = "SQL";
        /// <summary>
        /// Constructor of SQLNotification.
        /// Initializes the notification name.
        /// </summary>
        public SQLNotification()
        {
            this.NotificationName = NotificationType;
        }


    }


}
