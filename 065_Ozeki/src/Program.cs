/*
 * Entry point: records the running assembly's path for ZenbeNex, then passes the arguments to
 * OzProgram.Start.
 */
namespace Ozeki;

class Program
{
    [STAThread]
    static void Main(string[] args)
    {        
        string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().Location;
        if (args.Length == 0)
        {
            // An empty command line is treated as /foreground.
            args = new string[] {"/foreground"};
        }

        Console.WriteLine("Process entry point reached.");
        ZenbeNex.StarterAssemblyPath = assemblyName;
        Console.WriteLine("Let's go (" + assemblyName + ")!");
        OzProgram.Start(args);
    }
}
