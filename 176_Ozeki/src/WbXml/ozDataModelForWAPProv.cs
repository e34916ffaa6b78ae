using System.Collections.Generic;

namespace Ozeki.WbXml
{
    /// <summary>
    /// Root of a tree of allowed characteristics, each holding parameter rules and nested
    /// characteristics.
    /// </summary>
    public class ozDataModelForWAPProv
    {
        List<ozChsAndParms> rootChs = new List<ozChsAndParms>();

        public ozDataModelForWAPProv()
        {
        }


        // further functions for the build-up of this datamodel
        public void AddRootChs(ozChsAndParms cap)
        {
            //ezeket nem mindig ugy adjuk hozza hogy abbol letre lehet hozni
            //valami hasznalhato cuccot...
            //for example ,ha character set, akkor azt
            //csak ugy ahetunk hozza, hogy az este modell legyen a szabvaynos!
            rootChs.Add(cap);
        }
    }


    /// <summary>
    /// Rule for one characteristic: its name, its occurrence bounds and the parameters and child
    /// characteristics it allows. A bound of -2 means unset, and a max of -1 means unlimited.
    /// </summary>
    public class ozChsAndParms
    {

        public string characteristicName = "";
        /// <summary>
        /// -1 kulonleges, all-t is el kell fogadni.
        /// Hianya esetent -2
        /// </summary>
        public int minOccurence = -2;
        public int maxOccurence = -2;

        List<ozOneParmData> parms = new List<ozOneParmData>();
        List<ozChsAndParms> chAndPList = new List<ozChsAndParms>();


        public ozChsAndParms(string CharacteristicName, int chMinOccurence, int chMaxOccurence)
        {
            characteristicName = CharacteristicName;
            minOccurence = chMinOccurence;
            maxOccurence = chMaxOccurence;
        }


        public void AddCharacteristic(ozChsAndParms cap)
        {
            chAndPList.Add(cap);
        }


        public void AddParmData(ozOneParmData pData)
        {
            parms.Add(pData);
        }


        /// <summary>
        /// Vissza adja hogy milyen parmokkal rendelkezik ez
        /// Illetve hogy milyen chs-ok sorolodnak ebben
        /// </summary>
        public void getOwnParmDataAndChNames(ref List<string> chNames, ref List<ozOneParmData> pData)
        {
            // The caller receives the internal list itself, not a copy, so changes made through it
            // alter this rule. Only names are returned for the child characteristics.
            pData = parms;

            List<string> localChs = new List<string>();
            for (int i = 0; i < chAndPList.Count; i++)
            {
                localChs.Add(chAndPList[i].characteristicName);
            }

            chNames = localChs;
        }
    }


    public class ozOneParmData
    {
        public string name;

        /// <summary>
        /// -1 kulonleges, all-t is el kell fogadni.
        /// Hianya esetent -2
        /// </summary>
        public int minOccurence = -2;

        /// <summary>
        /// -1 kulonleges, all-t is el kell fogadni.
        /// Hianya esetent -2
        /// </summary>
        public int maxOccurence = -2;

        public ozOneParmData(string pName, int pMinOccurence, int pMaxOccurence)
        {
            name = pName;
            minOccurence = pMinOccurence;
            maxOccurence = pMaxOccurence;
        }


        /// <summary>
        /// Kielemezi hogy ez az adott oneParmData illeszkedik-e ezek szerint
        /// </summary>
        /// <returns></returns>
        public bool isSuitTheFollowingParmData(string parmName, int occurence)
        {
            if (name != parmName)
            {
                return false;
            }

            // With a max of -1 only the minimum is checked. An unset (-2) bound makes every count
            // outside the range check false, so a -2 max never matches.
            if (maxOccurence != -1 && occurence >= minOccurence && occurence <= maxOccurence)
            {
                return true;
            }

            if (maxOccurence == -1 && occurence >= minOccurence)
            {
                return true;
            }

            return false;
        }
    }
}
