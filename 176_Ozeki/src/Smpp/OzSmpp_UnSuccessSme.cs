/*
 * Builds a composite unsuccessful-SME entry from a destination address followed by its error
 * status code.
 */
namespace Ozeki.Smpp
{
    public class OzSmpp_UnSuccessSme : OzSmpp_PDUSegment
    {
        public OzSmpp_Address DestAddress { get; set; }
        public OzSmpp_ErrorStatusCode ErrorStatusCode { get; set; }

        public OzSmpp_UnSuccessSme() : base() { }

        /// <summary>
        /// Passes the raw bytes straight to the base segment constructor.
        /// </summary>
        public OzSmpp_UnSuccessSme(byte[] bytes) : base(bytes) { }

        public override void CreateFields() {
           DestAddress = new OzSmpp_Address();
           ErrorStatusCode = new OzSmpp_ErrorStatusCode();
        }

        /// <summary>
        /// The order of adding gives the address first and the status code second in Fields.
        /// </summary>
        public override void AddFields() {
           Fields.Add(DestAddress);
           Fields.Add(ErrorStatusCode);
        }

        public override string GetDescription() {
            return "Unsucessful SME (Composite Field)";
        }
    }
}
