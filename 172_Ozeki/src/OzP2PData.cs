/*
 * Message envelope passed between stations, holding sender, target station and domain, payload and
 * an expiry string, with an ID created on first read when none was set.
 */
using System;

namespace Ozeki
{
    public class OzP2PData
    {
     
        private string _id;
        /// <summary>
        /// The GUID is generated lazily and kept, so repeated reads return the same ID; assigning
        /// null makes the next read generate a fresh one.
        /// </summary>
        public string ID
        {
            get
            {
                if (_id == null)
                {
                    _id = Guid.NewGuid().ToString();
                }
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string FromStation;
        public string ToStation;

        public string ToDomain;

        public string Data;

        /// <summary>
        /// Datetime
        /// </summary>
        public string ValidUntil;

        public OzP2PData()
        {

        }

        public OzP2PData(string fromStation, string toStation, string toDomain, string data, string validUntil)
        {
            this.FromStation = fromStation;
            this.ToStation = toStation;
            this.ToDomain = toDomain;
            this.Data = data;
            this.ValidUntil = validUntil;
        }

    }
}
