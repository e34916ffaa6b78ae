/*
 * Adds a display name, listed as the "Name" column, to a DiagnosticTimeInfo key and info pair, and
 * puts that name in front of the base text form.
 */
namespace Ozeki
{
    public class DiagnosticTime : DiagnosticTimeInfo
{
        [OzA_List("Name")]
        public string Name { get; set; }

        public DiagnosticTime()
        {
            Name = string.Empty;

            return;
        }
        public DiagnosticTime(string name, string key, string info) :
            base(key,info)
        {
            Name = name;

            return;
        }

        public override string ToString()
        {
            string diag = base.ToString();

            // For example, name "Load", key "Parse" and info "00:00:01" give "Name: Load - Parse:
            // 00:00:01".
            return "Name: " + Name + " - " + diag;
        }
    }
}
