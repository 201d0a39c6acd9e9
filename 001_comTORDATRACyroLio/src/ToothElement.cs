/*
 * Describes one tooth element by a type code, a two-digit tooth number, an abutment kit ID and the
 * owning model element ID. The main constructor derives the type code from substrings of the kit
 * ID and then of the type text. It converts a tooth number from 1–32 into a two-digit code and
 * falls back to "00" otherwise. The copy constructor copies all four strings as they are.
 */
using System;

namespace com.TORDATRA.CyroLio
{
	internal struct ToothElement
	{
		public string		ToothElementTypeID;
		public string		ToothNumber;
        public string       AbutmentKitID;
        private string      strModelElementID;
		
		public ToothElement(ToothElement te)
		{
			ToothElementTypeID	= te.ToothElementTypeID;
			ToothNumber			= te.ToothNumber;
            AbutmentKitID       = te.AbutmentKitID;
            strModelElementID   = te.strModelElementID;
		}
        /// <summary>
        /// TypeID and KitID must be non-null, since Contains and ToLower are called on them; Model
        /// is only stored.
        /// </summary>
        public ToothElement(string TypeID, string Number, string KitID, string Model)
		{
			// These defaults remain when nothing matches: with no matching substring the type code
			// stays "", and the number stays "00" unless the switch finds 1–32.
			ToothNumber			= "00";
			ToothElementTypeID	= "";
			AbutmentKitID		= KitID;
			strModelElementID	= Model;

			// Kit checks run first, and each later match overwrites an earlier one. Any matching
			// type substring below then replaces the IA code set here.
			if (AbutmentKitID.Contains("Semados S 3.25"))
				ToothElementTypeID	= "IA1";
			if (AbutmentKitID.Contains("Semados S/RI 3.75"))
				ToothElementTypeID	= "IA2";
			if (AbutmentKitID.Contains("Semados S/RI 4.1"))
				ToothElementTypeID	= "IA3";
			if (AbutmentKitID.Contains("Semados S/RI 4.5"))
				ToothElementTypeID	= "IA4";
			if (AbutmentKitID.Contains("Semados S/RI 5.5"))
				ToothElementTypeID	= "IA5";
			if (AbutmentKitID.Contains("AbutmentKitS_nt_00"))
				ToothElementTypeID	= "IA";

            // The type checks also run in order with the last match winning, and all except the
            // "TK" check compare in lower case. Traces: "CrownPontic" matches crown (K), then
            // pontic (BM), then crownpontic (BK). "SecondaryCoping" gives KM and then TKS, and
            // "PrimaryTelescope" gives TK from "teles" and then TKP.
            if (TypeID.ToLower().Contains("crown"))
				ToothElementTypeID = "K";
			if (TypeID.ToLower().Contains("coping"))
				ToothElementTypeID = "KM";
			if (TypeID.ToLower().Contains("pontic"))
				ToothElementTypeID = "BM";
			if (TypeID.ToLower().Contains("crownpontic"))
				ToothElementTypeID = "BK";
			if (TypeID.ToLower().Contains("pontic") && TypeID.ToLower().Contains("anatom"))
				ToothElementTypeID = "BK";
			if (TypeID.Contains("TK"))
				ToothElementTypeID = "TK";
			if (TypeID.ToLower().Contains("teles"))
				ToothElementTypeID = "TK";
			if (TypeID.ToLower().Contains("secondarycrown"))
				ToothElementTypeID = "TKS";
			if (TypeID.ToLower().Contains("secondarycoping"))
				ToothElementTypeID = "TKS";
			if (TypeID.ToLower().Contains("primarytelescope"))
				ToothElementTypeID = "TKP";
			// Inlay and veneer come last, so they override everything above: "Veneer Crown" first
			// becomes K and ends as V.
			if (TypeID.ToLower().Contains("inlay"))
				ToothElementTypeID = "I";
            if (TypeID.ToLower().Contains("veneer"))
                ToothElementTypeID = "V";

			// The else below pairs with this if, so a null or empty Number gives "00".
			// Convert.ToInt16 throws on non-numeric text or on values outside the short range. A
			// parsed value outside 1–32, such as 0 or 33, reaches the default and gives "00".
			if (Number!=null && Number.CompareTo("")!=0)
            switch(System.Convert.ToInt16(Number))
            {
            //..... Oberkiefer .....
            case 1:  ToothNumber = "18";
                    break; 
            case 2:  ToothNumber = "17";	
                    break;
            case 3:  ToothNumber = "16";
                    break;
            case 4:  ToothNumber = "15";	
                    break;
            case 5:  ToothNumber = "14";
                    break;
            case 6:  ToothNumber = "13";
                    break;
            case 7:  ToothNumber = "12";
                    break;
            // Values 1–8 run from 18 down to 11 and 9–16 from 21 up to 28, so 8 gives 11 and 9
            // gives 21.
            case 8:  ToothNumber = "11";		//rechter mittlerer Schneidezahn
                    break;
            case 9:  ToothNumber = "21";
                    break;
            case 10: ToothNumber = "22";
                    break;
            case 11: ToothNumber = "23";
                    break;
            case 12: ToothNumber = "24";
                    break;
            case 13: ToothNumber = "25";
                    break;
            case 14: ToothNumber = "26";
                    break;
            case 15: ToothNumber = "27";
                    break;
            case 16: ToothNumber = "28";
                    break;

            //..... Unterkiefer .....
            case 17: ToothNumber = "38";
                    break; 
            // Values 17–24 run from 38 down to 31 and 25–32 from 41 up to 48, so 24 gives 31 and
            // 25 gives 41.
            case 18: ToothNumber = "37";	
                    break;
            case 19: ToothNumber = "36";
                    break;
            case 20: ToothNumber = "35";	
                    break;
            case 21: ToothNumber = "34";
                    break;
            case 22: ToothNumber = "33";
                    break;
            case 23: ToothNumber = "32";
                    break;
            case 24: ToothNumber = "31";		
                    break;
            case 25: ToothNumber = "41";
                    break;
            case 26: ToothNumber = "42";
                    break;
            case 27: ToothNumber = "43";
                    break;
            case 28: ToothNumber = "44";	
                    break;
            case 29: ToothNumber = "45";
                    break;
            case 30: ToothNumber = "46";
                    break;
            case 31: ToothNumber = "47";
                    break;
            case 32: ToothNumber = "48";		
                    break;
            default:  ToothNumber = "00";
					break;
            }
            else
            {
                ToothNumber = "00";
            };
        }
       

	}
}
