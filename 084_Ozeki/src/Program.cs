/*
 * Records the executing assembly's file location in ZenbeNex.StarterAssemblyPath, logs it, then
 * passes the command-line arguments unchanged to OzProgram.Start.
 */
using System;



namespace Ozeki
{
    internal class Program
    {
        /// <summary>
        /// Runs the main thread in a single-threaded COM apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            var assembly = System.Reflection.Assembly.GetExecutingAssembly();
            var path = assembly.Location;

            Console.WriteLine("Process entry point reached.");

            ZenbeNex.StarterAssemblyPath = path;
            Console.WriteLine($"Let's go ({path})!");
            OzProgram.Start(args);
        }
    }
}
