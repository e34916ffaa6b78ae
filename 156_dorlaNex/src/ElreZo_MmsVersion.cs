/*
 * Lists the MMS version strings that the MmsVersion setting may take; OnConfigure hands an
 * instance to the value validator with "6.10.0", the last entry, as the default.
 */
using System.Collections;

namespace dorlaNex
{
    public class ElreZo_MmsVersion : ArrayList
    {
        public ElreZo_MmsVersion()
        {
            // Versions is found at http://www.openmobilealliance.org/Technical/release_program/docs/MMS/V1_7-20130611-A/OMA-TS-MMS_ENC-V1_7-20130611-A.pdf (p.65)
            Add("5.1.0");
            // Entries are plain strings in ascending order and are not parsed, so supporting
            // another version only needs another Add.
            Add("5.2.0");
            Add("5.3.0");
            Add("5.4.0");
            Add("5.5.0");
            Add("5.6.0");
            Add("5.7.0");
            Add("5.8.0");
            Add("5.9.0");
            Add("5.10.0");
            Add("5.11.0");
            Add("6.1.0");
            Add("6.2.0");
            Add("6.3.0");
            Add("6.4.0");
            Add("6.5.0");
            Add("6.6.0");
            Add("6.7.0");
            Add("6.8.0");
            Add("6.9.0");
            Add("6.10.0");
        }
    }
}
