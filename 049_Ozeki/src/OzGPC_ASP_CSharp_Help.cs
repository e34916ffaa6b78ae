/*
 * Builds a scrollable, read-only programming guide for script connections: a title followed by six
 * steps. The constructor stores the compiler type, then Init adds each step through AddStep, which
 * takes its sample from getStepCode. That compiler type decides both which sample set, C# or VB,
 * is shown and which syntax highlighting the code editors use.
 */
namespace Ozeki
{
	public class OzGPC_ASP_CSharp_Help : OzGPC_List
	{
		/// <summary>
		/// Set in the constructor before Init runs, because getStepCode and AddStep read it while
		/// building the steps.
		/// </summary>
		private OzCompilerType _compiler;

		/// <summary>
		/// C# samples, one per step, chosen by getStepCode.
		/// </summary>
		private const string codeCS_Step1 = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
    }
}";

		private const string codeCS_Step2 = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
        public void Receive(Message msg)
        {
        }
    }
}";

		private const string codeCS_Step3 = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
        public void Receive(Message msg)
        {
            Reply(msg, ""Thank you for the message!"");
        }
    }
}";

		private const string codeCS_Step4 = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
        public void Receive(Message msg)
        {
            Send(""admin@localhost"", msg.Text);
        }
    }
}";

		private const string codeCS_Step5 = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
        public void Receive(Message msg)
        {
          	var message = new Message();
          	message.Text = ""Hello World!"";
            message.ToAddress = ""+4412345678910"";
          	message.ToConnection = ""admin@localhost"";
          	message.FromAddress = ""+448888999910"";
          
          	Send(message);
        }
    }
}";

		private const string codeCS_Step6 = @"
using System;

namespace Ozeki
{ 
    public class Program 
    {
        public void Receive(Message msg)
        {
          	Log(""Message received: "" + msg.Text);
        }
    }
}";

		/// <summary>
		/// VB counterparts of the C# samples, in the same step order.
		/// </summary>
		private const string codeVB_Step1 = @"
Imports System

Namespace Ozeki
    Public Class Program
    End Class
End Namespace
";

		private const string codeVB_Step2 = @"
Imports System

Namespace Ozeki
    Public Class Program
        Public Sub Receive(ByVal msg As Message)
        End Sub
    End Class
End Namespace
";

		private const string codeVB_Step3 = @"
Imports System

Namespace Ozeki
    Public Class Program
        Public Sub Receive(ByVal msg As Message)
            Reply(msg, ""Thank you for the message!"")
        End Sub
    End Class
End Namespace
";

		private const string codeVB_Step4 = @"
Imports System

Namespace Ozeki
    Public Class Program
        Public Sub Receive(ByVal msg As Message)
            Send(""admin@localhost"", msg.Text)
        End Sub
    End Class
End Namespace
";

		private const string codeVB_Step5 = @"
Imports System

Namespace Ozeki
    Public Class Program
        Public Sub Receive(ByVal msg As Message)
            Dim message = New Message()
            message.Text = ""Hello World!""
            message.ToAddress = ""+4412345678910""
            message.ToConnection = ""admin@localhost""
            message.FromAddress = ""+448888999910""
            Send(message)
        End Sub
    End Class
End Namespace
";

		private const string codeVB_Step6 = @"
Imports System

Namespace Ozeki
    Public Class Program
        Public Sub Receive(ByVal msg As Message)
            Log(""Message received: "" & msg.Text)
        End Sub
    End Class
End Namespace
";

		public OzGPC_ASP_CSharp_Help(OzCompilerType compiler)
		{
			this.ItemDistance = "10px";
			this._compiler = compiler;
			this.Init();
		}

		private void Init()
		{
			// Caps the panel size and scrolls vertically, so the six steps and their editors do
			// not stretch the form; CSSUpdate then applies these settings.
			CSS.Box.MaxWidth = "460px";
			CSS.Box.MaxHeight = "500px";
			CSS.Box.Padding = "0 5px";
			CSS.Box.OverflowY = BoxOverflow.Auto;
			CSSUpdate();

			// The title text is the same for both compiler types.
			OzGPC_SectionTitle h1 = new OzGPC_SectionTitle("ASP C# programming guide");
			Add(h1);

			// An empty label makes AddStep skip the bold heading, so the first two steps show only
			// their description and code.
			AddStep(string.Empty, "Create a class named 'Program' in the 'Ozeki' namespace. You may also include the necessary using directives.", getStepCode(1));
			AddStep(string.Empty, "Implement the 'Receive' function inside the 'Program' class. This function will be called when your connection receives a message. The parameter of the 'Receive' function will be an object with the type of 'Message'.", getStepCode(2));
			AddStep("Send a reply message", "When receiving a message, you may send a reply to notify your sender of successful delivery. To achieve this, you may use the built-in 'Reply' function.", getStepCode(3));
			AddStep("Message forwarding", "You may also forward your received message to an other connection by using the 'Send' function.", getStepCode(4));
			AddStep("Compose your message", "Composing a message is easier, than you think. You just need to use the built-in 'Message' type to create a new message object. In the following example, when a message was received, we will create and send a new message to the admin connection.", getStepCode(5));
			AddStep("Logging", "Using log messages will make debugging your script much easier. By calling the 'Log' function you may implement proper logging in your script if needed.", getStepCode(6));
		}

		/// <summary>
		/// Wraps one step in its own list: an optional bold label, the description, then an
		/// optional code editor. Each step is added to this panel in call order.
		/// </summary>
		private void AddStep(string label, string desc, string code)
		{
			OzGPC_List l = new OzGPC_List();
			l.ItemDistance = "5px";
			// Flex 0 0 auto keeps the step at its natural height inside the scrolling panel
			// instead of letting it shrink or grow.
			l.CSS.Box.Flex = "0 0 auto";
			l.CSSUpdate();

			if (!string.IsNullOrEmpty(label))
			{
				OzGPC_Label lab = new OzGPC_Label(label);
				lab.Bold = true;
				l.Add(lab);
			}

			l.Add_Label(desc);

			// Skipped when getStepCode returns an empty string, which happens for a step number
			// outside 1 to 6.
			if (!string.IsNullOrEmpty(code))
			{
				// Any compiler other than CSharp gets VB highlighting, matching the sample choice
				// in getStepCode.
				OzGPC_CodeEditor ed = new OzGPC_CodeEditor(_compiler == OzCompilerType.CSharp ? SolvaVexSyntax.CSHARP : SolvaVexSyntax.VB, code, false, true);
				// With the editor disabled and pointer events off, the sample can be neither
				// edited nor clicked; it only displays code.
				ed.Enabled = false;
				ed.CSS.Box.Width = "100%";
				ed.CSS.Basic.PointerEvents = BasicUIPointerEvents.None;
				ed.CSSUpdate();
				l.Add(ed);
			}

			Add(l);
		}

		/// <summary>
		/// Maps a step number to its sample for the current compiler; for example, step 3 with
		/// VisualBasic returns codeVB_Step3. Numbers outside 1 to 6 give an empty string.
		/// </summary>
		private string getStepCode(int step)
		{
			switch (step)
			{
				case 1:
					return _compiler == OzCompilerType.CSharp ? codeCS_Step1 : codeVB_Step1;
				case 2:
					return _compiler == OzCompilerType.CSharp ? codeCS_Step2 : codeVB_Step2;
				case 3:
					return _compiler == OzCompilerType.CSharp ? codeCS_Step3 : codeVB_Step3;
				case 4:
					return _compiler == OzCompilerType.CSharp ? codeCS_Step4 : codeVB_Step4;
				case 5:
					return _compiler == OzCompilerType.CSharp ? codeCS_Step5 : codeVB_Step5;
				case 6:
					return _compiler == OzCompilerType.CSharp ? codeCS_Step6 : codeVB_Step6;
				default:
					return string.Empty;
			}
		}
	}
}
