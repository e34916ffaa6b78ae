/*
 * Defines the Array OzML element, which stores a list of items in the execution context under the
 * given ID so that later elements, such as the ForEach in the example, can iterate over it.
 * Running it has no effect beyond that context write, needs no call, and completes at once.
 */
using System;
using System.Collections.Generic;
using Ozeki.Common;
using System.Resources;

namespace Ozeki.OzML.Commands
{
    [OzA_NiceTypeName("Array")]
    [OzA_Description("The Array is a data structure which can store a fixed-size sequential collection of elements.", 
                         Description100 = "Every Array has an ID which is clearly identify that array and it has undeterminded number of string items.", 
                         Description1000 = "It's really practical when you would like to collect all of your information about the incoming new and old messages.")]
    [OzA_Example(Title="Simple example",
                Description="The ID of this array is 'sampleArray'. For example if you would like to reach that array to iterate it with ForEach loop, the source of the ForEach will be that ID. The Array has two items: Hello and Welcome. And you can iterate this array with the ForEach loop.",
                ExampleCode= simpleExample
                )]
    class OzApi_Command_Array : OzApi_Command_Abstract
    {
        /// <summary>
        /// In this sample the context ends up holding "sampleArray" with two items, and the ForEach
        /// then speaks "Hello" and "Welcome" in turn through $item.
        /// </summary>
        const string simpleExample =
            "<Response>\r\n" +
			"    <array id='sampleArray'>\r\n" +
			"        <item>Hello</item>\r\n" + 
			"        <item>Welcome</item>\r\n"+
			"    </array>\r\n" +
			"\r\n" +
			"    <ForEach source='sampleArray'>\r\n" + 
			"        <speak>$item</speak>\r\n" + 
			"    </ForEach>\r\n" +
			"</Response>";

        [OzA_Api_Param("ID", "This ID will clearly identify the array and you can reach this array with this ID.", "sampleArray", true)]
        public string ID
        {
            get;
            set;
        }

		public override string Name
		{
			get
			{
				return "Array";
			}
		}

		public override string Description
		{
			get
			{
				return "The Array is a data structure which can store a fixed-size sequential collection of elements.";
			}
		}

		public override bool RequestSupported
		{
			get
			{
				return false;
			}
		}

        public override bool ResponseSupported
        {
            get
            {
                return false;
            }
        }

        public override bool NeedCall
        {
            get
            {
                return false;
            }
        }

        public override List<OzApi_ResponseCodes> Responses
        {
            get
            {
                return new List<OzApi_ResponseCodes>();
            }
        }


        public override OzApi_CommandCategory Category
        {
            get { return OzApi_CommandCategory.Misc; }
        }
        
        /// <summary>
        /// Unlike ID, it carries no OzA_Api_Param attribute, and OnStarted tolerates it being null.
        /// </summary>
        public List<object> Items
        {
            get;
            set;
        }

        public override OzApi_CommandResultStandard OnStarted(OzApi_Context context)
        {
			// With no items nothing is written, so whatever the context already holds under that
			// ID is left as it was, and the command still reports Success.
			if (Items != null)
			{
				context.SetArray(ID, Items);
			}

			// Completes before returning because storing the array is the whole job.
			OnCompleted();

			return new OzApi_CommandResultStandard(OzApi_ResponseCodes.Success);
        }
    }
}
