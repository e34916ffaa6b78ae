/*
 * Settings tables that processSettings reads from mmscList and fills with decoded operator names
 * and a sorted list of those names.
 */
using System.Collections;

namespace quareZo
    {
    public partial class quareZoSettings
        {
        public Hashtable mmscList = new Hashtable();
        public Hashtable myNiceSettings = new Hashtable();                
        public ArrayList operatorNames = new ArrayList();        
        }
    }
