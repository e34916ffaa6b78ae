/*
 * Builds this computer's hardware ID from three components read from
 * OzBaseHardwareIDHelper.Instance: mass storage, CPU and network. Each component becomes an
 * OzHardwareAzonosito holding its letter code and a six-character signature. OzHardware joins them
 * once, in its constructor, into ID, and Instance hands out that single object.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ozeki {
    [Serializable]
    public class OzHardwareAzonosito {
        public OzHardwareIDLetter Betukod;
        public string Alairas;

        /// <summary>
        /// Setting this stores the first six characters of CyneTraStrings.md5 of the value in
        /// Alairas. A null, empty or under-three-character value is first replaced by "000000", so
        /// all such components get the same signature.
        /// </summary>
        public string HardwareAzonosito {
            set {
                if (string.IsNullOrEmpty(value) || value.Length < 3) {
                    value = "000000";
                }

                Alairas = CyneTraStrings.md5(value).Substring(0, 6);
            }
        }
    }

    [Serializable]
    public class OzHardware {
        static OzHardware _instance;
        public string ID;

        List<OzHardwareAzonosito> Alkatreszek;

        public static OzHardware Instance {
            get {
                if (_instance == null)
                    _instance = new OzHardware();
                return _instance;
            }
        }

        /// <summary>
        /// The list must exist and be filled before ID is built from it.
        /// </summary>
        OzHardware() {
            Alkatreszek = new List<OzHardwareAzonosito>();
            Alkatreszek_Base();
            ID = AlkatreszAzonosito();
        }

        /// <summary>
        /// Gives all letter codes in list order, a dash, then all signatures; with three components
        /// the part after the dash is 18 characters.
        /// </summary>
        private string AlkatreszAzonosito() {
            StringBuilder letterKod = new StringBuilder();
            StringBuilder aairas = new StringBuilder();

            foreach (OzHardwareAzonosito Alkatresz in Alkatreszek) {
                letterKod.Append(Alkatresz.Betukod);
                aairas.Append(Alkatresz.Alairas);
            }

            return letterKod.ToString() + "-" + aairas.ToString();
        }

        /// <summary>
        /// The order of these additions sets the order within ID: mass storage, CPU, network.
        /// </summary>
        private void Alkatreszek_Base() {
            OzHardwareAzonosito Alkatresz = new OzHardwareAzonosito();
            OzHardwareID pHardwareIDMassStorage = OzBaseHardwareIDHelper.Instance.HardwareIDMassStorage;
            Alkatresz.Betukod = pHardwareIDMassStorage.BetuKod;
            Alkatresz.HardwareAzonosito = pHardwareIDMassStorage.GetHardwareIDString();
            Alkatreszek.Add(Alkatresz);

            OzHardwareAzonosito Alkatresz2 = new OzHardwareAzonosito();
            OzHardwareID pHardwareIDCPU = OzBaseHardwareIDHelper.Instance.HardwareIDCPU;
            Alkatresz2.Betukod = pHardwareIDCPU.BetuKod;
            Alkatresz2.HardwareAzonosito = pHardwareIDCPU.GetHardwareIDString();
            Alkatreszek.Add(Alkatresz2);

            OzHardwareAzonosito Alkatresz3 = new OzHardwareAzonosito();
            OzHardwareID pHardwareIDNetwork = OzBaseHardwareIDHelper.Instance.HardwareIDNetwork;
            Alkatresz3.Betukod = pHardwareIDNetwork.BetuKod;
            Alkatresz3.HardwareAzonosito = pHardwareIDNetwork.GetHardwareIDString();
            Alkatreszek.Add(Alkatresz3);
        }
    }
}
