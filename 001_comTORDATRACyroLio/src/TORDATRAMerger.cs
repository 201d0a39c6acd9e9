/*
 * Bundles a description, a position counter and three ArrayLists into one value; the constructor
 * keeps the caller's list references, so list changes show on both sides.
 */
using System.Collections;

namespace com.TORDATRA.CyroLio
{
    internal struct TORDATRAMerger
    {
        public string strDescription;
        public int iPosCounter;
        public ArrayList alExist;
        public ArrayList alValid;
        public ArrayList alInvalid;

        public TORDATRAMerger(string strDescr, int iPosCounterIn, ArrayList Exist, ArrayList Valid, ArrayList Invalid)
        {
            strDescription = strDescr;
            iPosCounter = iPosCounterIn;
            alExist = Exist;
            alValid = Valid;
            alInvalid = Invalid;
        }
    }
}
