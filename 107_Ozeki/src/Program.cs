/*
 * Process entry point: finds the file of the assembly holding OzekiEntryPoint, records that path
 * with ZenbeNex, then hands the command-line arguments to OzProgram.Start.
 */
using System;
using System.Diagnostics;
using Ozeki.BootLoader;

namespace Ozeki
{
    class Program
    {
	[STAThread]
        static void Main(string[] args)
        {
            string entryAssemblyPath = System.Reflection.Assembly.GetAssembly(typeof(OzekiEntryPoint)).Location;
            System.Console.WriteLine("Process entry point reached.");
            // Runs before OzProgram.Start, so the path is already recorded when startup begins.
            ZenbeNex.SetEntryExe(entryAssemblyPath); // Sets the entry Exe-s location
            System.Console.WriteLine($"Let's go ({entryAssemblyPath})!");
            OzProgram.Start(args);
        }
    }
}
