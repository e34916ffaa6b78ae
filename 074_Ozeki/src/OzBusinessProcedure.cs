/*
 * Business procedure: a task list of OzBusinessTask steps that the hub creates for each matching
 * procedure type, registers and executes.
 */
using System.Linq.Expressions;
using System.Runtime.Serialization;

using Ozeki.Core;
using Ozeki.Token;

namespace Ozeki
{ 
    [OzA_NiceTypeName("Business procedure type")]
    [OzA_Icon("computer-pc.svg")]
    [OzA_Description("This is a business procedure type")]
    [DataContract(Name = "OzBusinessProcedure", Namespace = "Ozeki")]
	public class OzBusinessProcedure : OzTaskList<OzBusinessTask>
	{
	}
}
