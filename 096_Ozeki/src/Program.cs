/*
 * Entry point that passes the command-line arguments straight to OzProgram.Start.
 */
namespace Ozeki
{
    public class Program
    {
        private static void Main(string[] args)
        {
            OzProgram.Start(args);
        }
    }
}
