/*
 * Executor for user scripts that define an Ozeki.Program class. Before compiling,
 * InjectAdditionalSources rewrites the user's Program declaration into a partial class and adds a
 * companion partial Program source in C# or Visual Basic that offers Send, Reply and Log. It also
 * prefixes a Message alias, and AddReferencedAssemblies adds the Ozeki.Base and Ozeki.Common
 * paths. After the base Run creates the Program instance, Execute hands the callback to the static
 * SetInstance, which caches the callback's Send, SendMessage and Log methods. OnMessageReceived
 * then calls Receive on the running instance for each message.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Scripting code to use with Ozeki PBX. Use this code executor to use Ozeki PBX functions 
    /// </summary>
    public class SolvaVexExecutorOzeki : SolvaVexExecutorBase
    {
        /// <summary>
        /// Assembly names that addOzFrameworkBase and addOzFrameworkCommon resolve to file paths.
        /// </summary>
        public const string AssemblyName_Base = "Ozeki.Base";
        public const string AssemblyName_Common = "Ozeki.Common";

        /// <summary>
        /// The object whose public Send, SendMessage and Log methods the script's Program calls.
        /// Without it Execute does nothing, so Send and Reply return null and Log does nothing.
        /// </summary>
        ISolvaVexExecutor _callback;

        /// <summary>
        /// With this constructor the script still compiles and is instantiated, but SetInstance is
        /// never called.
        /// </summary>
        public SolvaVexExecutorOzeki()
        {
        }

        public SolvaVexExecutorOzeki(ISolvaVexExecutor callback)
        {
            _callback = callback;
        }

        /// <summary>
        /// Visual Basic counterpart of the C# companion below. Being Partial in namespace Ozeki, it
        /// merges with the user's Program class. GetMethod throws when the callback lacks the named
        /// public method, and a null value is ignored.
        /// </summary>
        const string codeToInjectVisualBasic =
@"
Imports System
Imports System.Reflection
Imports System.Collections.Generic
Imports Message = Ozeki.OzMessage

Namespace Ozeki
    Public Partial Class Program
        Private Shared SendMethod As MethodInfo
        Private Shared SendMessageMethod As MethodInfo
        Private Shared LogMethod As MethodInfo
        Private Shared _myType As Type
        Private Shared _myInstance As Object

        Public Shared Sub SetInstance(ByVal value As Object)
            If value Is Nothing Then Return
            _myInstance = value
            _myType = value.[GetType]()
            SendMethod = GetMethod(""Send"")
            SendMessageMethod = GetMethod(""SendMessage"")
            LogMethod = GetMethod(""Log"")
        End Sub

        Private Shared Function GetMethod(ByVal name As String) As MethodInfo
            Dim method = _myType.GetMethod(name)
            If method Is Nothing Then Throw New Exception(""Method does not exists: "" & name & ""."")
            Return method
        End Function

        Public Shared Function Send(ByVal connection As String, ByVal message As String, ByVal Optional tags As Dictionary(Of String, String) = Nothing) As String
            If SendMethod Is Nothing Then Return Nothing
            Return TryCast(SendMethod.Invoke(_myInstance, New Object() {connection, message, tags}), String)
        End Function

        Public Shared Function Send(ByVal msg As Message) As String
            If SendMessageMethod Is Nothing Then Return Nothing
            Return TryCast(SendMessageMethod.Invoke(_myInstance, New Object() {msg}), String)
        End Function

        Public Shared Function Reply(ByVal msg As Message, ByVal replymsg As String) As String
            If SendMessageMethod Is Nothing Then Return Nothing
            Dim msgReply = New Message()
            msgReply.ToConnection = msg.FromConnection
            msgReply.ToAddress = msg.FromAddress
            msgReply.Text = replymsg
            Return TryCast(SendMessageMethod.Invoke(_myInstance, New Object() {msgReply}), String)
        End Function

        Public Shared Sub Log(ByVal message As String)
            If LogMethod Is Nothing Then Return
            LogMethod.Invoke(_myInstance, New Object() {message})
        End Sub
    End Class
End Namespace
";

        /// <summary>
        /// Compiled as an additional source next to the user's code. Reply builds a new message
        /// addressed to the sender's connection and address. Each call goes through a MethodInfo
        /// cached on the callback instance and returns that method's result as a string, or null if
        /// it is not a string.
        /// </summary>
        const string codeToInjectCSharp =
@"
using System;
using System.Reflection;
using System.Collections.Generic;
using Message = Ozeki.OzMessage;

namespace Ozeki
{
    public partial class Program
    {
        static MethodInfo SendMethod;
        static MethodInfo SendMessageMethod;
        static MethodInfo LogMethod;

        static Type _myType;
        static object _myInstance;
        public static void SetInstance(object value)
        {
            if (value == null) return;

            _myInstance = value;
            _myType = value.GetType();

            SendMethod = GetMethod(""Send"");
            SendMessageMethod = GetMethod(""SendMessage"");
            LogMethod = GetMethod(""Log"");
        }

        private static MethodInfo GetMethod(string name)
        {
            var method = _myType.GetMethod(name);
            if (method == null) throw new Exception(""Method does not exists: ""+name+""."");
            return method;
        }

        /// <summary>
        /// Sends a message to a connection
        /// </summary>
        /// <param name=""connection"">The name of the type of the connection to use to send the message to</param>
        /// <param name=""message"">The message text</param>
        /// <param name=""tags"">Additional information to be included in the message. For example in an e-mail message you can specify the message subject or add attachemnts in this field.</param>
        /// <returns>A unique message ID is returned. This ID is used to reference the message in submit and delivery reports.</returns>
        public static string Send(string connection, string message, Dictionary<string, string> tags = null)
        {
            if (SendMethod == null) return null;
            return SendMethod.Invoke(_myInstance, new object[] { connection, message, tags }) as string;
        }

        /// <summary>
        /// Sends a message to a connection
        /// </summary>
        /// <param name=""msg"">The message object</param>
        /// <returns>A unique message ID is returned. This ID is used to reference the message in submit and delivery reports.</returns>
        public static string Send(Message msg)
        {
            if (SendMessageMethod == null) return null;
            return SendMessageMethod.Invoke(_myInstance, new object[] { msg }) as string;
        }

        /// <summary>
        /// Reply to a message. Use this command to send a message to the same connection and same address you got in the received message
        /// </summary>
        /// <param name=""msg"">The message object, you wish to reply to</param>
        /// <param name=""replymsg"">The message text to reply</param>
        /// <returns>A unique message ID is returned. This ID is used to reference the message in submit and delivery reports.</returns>
        public static string Reply(Message msg, string replymsg)
        {
            if (SendMessageMethod == null) return null;
            var msgReply = new Message();
            msgReply.ToConnection = msg.FromConnection;
            msgReply.ToAddress = msg.FromAddress;
            msgReply.Text = replymsg;
            return SendMessageMethod.Invoke(_myInstance, new object[] { msgReply }) as string;
        }

        /// <summary>
        /// Logs a message to the console
        /// </summary>
        /// <param name=""message"">The log message text</param>
        public static void Log(string message)
        {
            if (LogMethod == null) return;
            LogMethod.Invoke(_myInstance, new object[]{ message });
        }
    }
} 
";

        #region Injecting
        private string GetMessageAlias()
        {
            // The alias is placed in front of the user's source by injectMessageAlias; any
            // CompilerType other than CSharp gets the Visual Basic form.
            switch (CompilerType)
            {
                case OzCompilerType.CSharp:
                    return "using Message = Ozeki.OzMessage;" + Environment.NewLine + "#line 1" + Environment.NewLine; // errors tell the lines of the user's code
                case OzCompilerType.VisualBasic:
                default:
                    return "Imports Message = Ozeki.OzMessage : "; // on the first line of the user's code, so errors tell its lines
            }
        }

        /// <summary>
        /// The companion source goes into additionalSources, which CompileCode later places after
        /// the user's source; the user's own text changes only by the partial rewrite and the alias
        /// prefix.
        /// </summary>
        protected override string InjectAdditionalSources(string src, List<string> additionalSources)
        {
            src = injectOzekiInterface(src, additionalSources);
            src = injectMessageAlias(src);
            return src;
        }
        #endregion

        /// <summary>
        /// Both paths are added to the list the base Compile passes in, which is the executor's
        /// stored referencedAssemblies list itself.
        /// </summary>
        protected override void AddReferencedAssemblies(List<string> assemblies)
        {
            addOzFrameworkBase(assemblies);
            addOzFrameworkCommon(assemblies);
        }

        protected void addOzFrameworkBase(List<string> referencedAssemblies)
        {
            string path = OzReflection.GetAssemblyLocation(AssemblyName_Base);
            referencedAssemblies.Add(path);
        }

        protected void addOzFrameworkCommon(List<string> referencedAssemblies)
        {
            string path = OzReflection.GetAssemblyLocation(AssemblyName_Common);
            referencedAssemblies.Add(path);
        }

        string injectOzekiInterface(string source, List<string> additionalSources)
        {
            switch (CompilerType)
            {
                case OzCompilerType.CSharp:
                    // Only the exact, case-sensitive text "public class Program" is rewritten. A
                    // declaration written otherwise, e.g. with two spaces or an extra modifier,
                    // stays non-partial and then conflicts with the companion Program.
                    source = System.Text.RegularExpressions.Regex.Replace(source, @"public class Program", "public partial class Program");
                    break;
                case OzCompilerType.VisualBasic:
                default:
                    // Visual Basic keywords ignore case, but this replacement matches only the
                    // exact casing "Public Class Program".
                    source = System.Text.RegularExpressions.Regex.Replace(source, @"Public Class Program", "Public Partial Class Program");
                    break;
            }

            string codeToInject = GetCorrectCodeToInject();
            // Each call adds one companion source, chosen by CompilerType.
            additionalSources.Add(codeToInject);

            return source;
        }

        string GetCorrectCodeToInject()
        {
            switch (CompilerType)
            {
                case OzCompilerType.CSharp:
                    return codeToInjectCSharp;
                case OzCompilerType.VisualBasic:
                // Any type other than CSharp, VisualBasic included, gets the Visual Basic
                // companion.
                default: return codeToInjectVisualBasic;
            }
        }

        string injectMessageAlias(string source)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(GetMessageAlias());
            // AppendLine adds a trailing newline; the user's text itself is otherwise unchanged.
            sb.AppendLine(source);
            return sb.ToString();
        }

        /// <summary>
        /// Call this method to run the Receive function defined in the code
        /// </summary>
        /// <param name="msg">The received message</param>
        public virtual void OnMessageReceived(OzMessage msg)
        {
            // Messages that arrive before Run has created an instance, or after Stop has cleared
            // it, are ignored.
            if (RunningInstance == null) return;
            string error;
            OzReflection.InvokeMethod(RunningInstance, "Receive", new object[] {msg}, out error);
            // A null or empty error raises nothing, because the string overload of
            // CallOnDisplayErrors returns early.
            CallOnDisplayErrors(error);
        }

        protected override void Execute()
        {
            if (_callback == null) return;
            string runTimeError;
            // SetInstance is static, so the instance argument only supplies its type. If the
            // callback lacks Send, SendMessage or Log, the exception thrown inside SetInstance
            // comes back through runTimeError with the method name.
            this.InvokeMethod(RunningInstance, "SetInstance", new object[] { _callback }, out runTimeError);
            CallOnDisplayErrors(runTimeError);
        }
    }
}
