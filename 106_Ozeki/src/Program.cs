/*
 * Finds this assembly's file path, registers it with ZenbeNex, then starts OzProgram with the
 * caller's arguments or "/foreground".
 */
using System;
using System.Reflection;

namespace Ozeki
{
    class Program
    {
        /// <summary>
        /// Empty; used only as a type handle to locate this assembly.
        /// </summary>
        private class OzekiEntryPoint { }

        [STAThread]
        static void Main(string[] args)
        {
            var executable = Assembly.GetAssembly(typeof(OzekiEntryPoint)).Location;
            var xParameters = new string[] { "/foreground" };
            // Caller arguments replace the default entirely rather than adding to it.
            if (args.Length > 0)
                xParameters = args;

            Console.WriteLine("Process entry point reached.");
            ZenbeNex.SetEntryExe(executable);
            Console.WriteLine("Let's go ({0})!", executable);
            OzProgram.Start(xParameters);
        }
    }
}
