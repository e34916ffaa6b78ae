using System;
using System.ComponentModel;
using System.Reflection;

namespace Ozeki
{
    /// <summary>
    /// One command of the HTTP API (v1) and of the OzML scripts: the factory creates it, fills its
    /// OzA_Api_Param properties from the request through SetParameter, and its executor runs it.
    /// </summary>
    public abstract class OzApi_Command
    {
        /// <summary>
        /// Runs the command; the factory that created it sets it.
        /// </summary>
        public OzApi_Execute Executor;

        public OzLogSource LogSource { get; set; }

        /// <summary>
        /// The name the command is called by (the "action" parameter), e.g. "sendmessage".
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Other names the command is called by.
        /// </summary>
        public virtual string[] Aliases
        {
            get { return null; }
        }

        /// <summary>
        /// False for commands that may be called without a username and password.
        /// </summary>
        public virtual bool RequiresAuthorization
        {
            get { return true; }
        }

        public abstract OzApi_CommandResult Execute(OzApi_Context context);

        /// <summary>
        /// Starts a command that may complete later (OzML); a plain command is executed at once.
        /// </summary>
        public virtual OzApi_CommandResultStandard Start(OzApi_Context context)
        {
            OzApi_CommandResult result = Execute(context);
            return result as OzApi_CommandResultStandard ?? new OzApi_CommandResultStandard(OzApi_ResponseCodes.Ok);
        }

        public virtual void Cancel()
        {
        }

        /// <summary>
        /// Sets the property of the given name from its text value; false if there is no such
        /// property or the value does not convert to its type.
        /// </summary>
        public virtual bool SetParameter(string paramName, string value)
        {
            if (!IsValidParameterName(paramName))
            {
                return false;
            }

            return LoadValueIntoProperty(paramName, value);
        }

        /// <summary>
        /// True if the command has a writable property of the given name.
        /// </summary>
        protected bool IsValidParameterName(string paramName)
        {
            PropertyInfo property = GetType().GetProperty(paramName);
            return property != null && property.CanWrite;
        }

        /// <summary>
        /// Converts the text value to the type of the named property and sets it; false if there is
        /// no such property or the value does not convert.
        /// </summary>
        protected bool LoadValueIntoProperty(string paramName, string value)
        {
            PropertyInfo property = GetType().GetProperty(paramName);
            if (property == null || !property.CanWrite)
            {
                return false;
            }

            try
            {
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                object converted;
                if (type == typeof(string))
                {
                    converted = value;
                }
                else if (type.IsEnum)
                {
                    converted = Enum.Parse(type, value, true);
                }
                else
                {
                    converted = TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
                }
                property.SetValue(this, converted, null);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// An example request URL for the help pages.
        /// </summary>
        public virtual string GetExampleRequestHeader()
        {
            return null;
        }

        public event EventHandler<CommandResultEventArgs> OnCompleted;
        public event EventHandler<CommandResultEventArgs> OnError;
        public event EventHandler<NotificationEventArgs> OnNotification;

        protected void CallOnCompleted(CommandResultEventArgs e)
        {
            OnCompleted?.Invoke(this, e);
        }

        protected void CallOnError(CommandResultEventArgs e)
        {
            OnError?.Invoke(this, e);
        }

        protected void CallOnNotification(NotificationEventArgs e)
        {
            OnNotification?.Invoke(this, e);
        }
    }
}
