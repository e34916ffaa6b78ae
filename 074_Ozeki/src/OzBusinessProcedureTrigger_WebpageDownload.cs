/*
 * Procedure trigger that adds a webpage name field to the base trigger.
 */
namespace Ozeki
{
    public class OzBusinessProcedureTrigger_WebpageDownload : OzBusinessProcedureTrigger
    {
        public string WebageName;
    }
}
