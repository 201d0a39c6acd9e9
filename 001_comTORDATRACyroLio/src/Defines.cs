/*
 * Holds program-wide settings and lookup tables: version and release text, an end date, two
 * limits, scanner names, and per-customer-group tables of materials, indications, shade colors and
 * countries. Every field of Defines itself is static and shared, and each property setter replaces
 * the value for every caller. GetMaterialList and GetIndicationList choose a base table by
 * Program.CustomerGroup, and for indications also by Program.ProgramConfig.Language, on every
 * call. Unless all entries are requested, they then drop entries named in the ProgramConfig hide
 * lists. IsMaterialWithColor and Colors match a material string by substring to decide whether a
 * shade list applies and which one. The two nested structs carry abutment kit values, the second
 * with an extra Position.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace com.TORDATRA.CyroLio
{
    public class Defines
	{
        /// <summary>
        /// Program.CustomerGroup holds one of these values. Test has no case of its own anywhere
        /// below, so it gets the default material table, the language-chosen indication list and
        /// none of the RPD or splint entries.
        /// </summary>
        public enum CustomerGroup
        {
            Test, General, Deutschland, USA, Canada,
            France_TORDATRA, France_JALNEVIA, France_SOLMENIX,
            Japan_Veldetia, China_Ixvazo, ValteRio
        }

        /// <summary>
        /// Read once when the class is first used; the Version getter then trims this field in
        /// place.
        /// </summary>
        private static string strVersion = Application.ProductVersion;
        private static string strDateRelease = "Date Release: 31.08.2021";
        /// <summary>
        /// Exposed and replaceable through LaufzeitEnde; nothing in this class compares against it.
        /// </summary>
        private static DateTime dtLaufzeitEnde = new DateTime(2022, 7, 31);
        /// <summary>
        /// Kept as a plain static string and returned or replaced through ZipPasswort.
        /// </summary>
        private static string strZipPasswort = "<zip-password>";
        /// <summary>
        /// Both limits start from the backing fields declared further down. Static initializers run
        /// in text order, but none of them reads another, so their position does not matter.
        /// </summary>
        public static int GrenzeFrontDef
        {
            get { return intGrenzeFrontDef; }
            set { intGrenzeFrontDef = value; }
        }
        public static int GrenzeNormalDef
        {
            get { return intGrenzeNormalDef; }
            set { intGrenzeNormalDef = value; }
        }
        public static string ZipPasswort
        {
            get { return strZipPasswort; }
            set { strZipPasswort = value; }
        }
        private static int intGrenzeFrontDef = 14;
        private static int intGrenzeNormalDef = 20;
        public static DateTime LaufzeitEnde
        {
            get { return dtLaufzeitEnde; }
            set { dtLaufzeitEnde = value; }
        }
        public static string Version
        {
            get { string s = strVersion;
                  int i = s.IndexOf(".", 0);
                  if  (i != -1)
                  {
                      i = s.IndexOf(".", i + 1);

                      if (i != -1)
                      {
                          i = s.IndexOf(".", i + 1);
                          if (i != -1)
                          {
                              strVersion = s.Substring(0, i);
                          }
                      }
                  }
                return strVersion;
            }
            set { strVersion = value; }
        }
        public static string DateRelease
        {
            get { return strDateRelease; }
            set { strDateRelease = value; }
        }
        /// <summary>
        /// Returns the stored array itself, not a copy, so writing an element through it changes
        /// the list for every later reader. The same holds for Countries, CountriesUSA and
        /// CountriesRU.
        /// </summary>
        public static string[] Scanner
        {
            get { return strScanner; }
            set { strScanner = value; }
        }
        private static string[] strScanner = new string[]{ "3Shape", "Exocad supported", "Dental Wings" };

        #region GetMaterialList
        /// <summary>
        /// Chooses the base table by Program.CustomerGroup. The three France groups share one
        /// table, while Test, General and Deutschland fall to the default strMaterial, and every
        /// other group has its own table. With bAllMaterials the table is returned unfiltered.
        /// Otherwise entries named in Program.ProgramConfig.HideMaterials are dropped and the
        /// result is padded to at least two entries.
        /// </summary>
        public static string[] GetMaterialList(bool bAllMaterials)
        {
            string[] strMaterialsAll;

            switch(Program.CustomerGroup)
            {
                case CustomerGroup.China_Ixvazo:
                    strMaterialsAll = strMaterialChina;
                    break;
                case CustomerGroup.France_TORDATRA: case CustomerGroup.France_JALNEVIA: case CustomerGroup.France_SOLMENIX:
                    strMaterialsAll = strMaterialTORDATRAFrance;
                    break;
                case CustomerGroup.Japan_Veldetia:
                    strMaterialsAll = strMaterialVeldetiaJapan;
                    break;
                case CustomerGroup.ValteRio:
                    strMaterialsAll = strMaterialRU;
                    break;
                case CustomerGroup.USA:
                    strMaterialsAll = strMaterialUSA;
                    break;
                case CustomerGroup.Canada:
                    strMaterialsAll = strMaterialCanada;
                    break;
                default:
                    strMaterialsAll = strMaterial;
                    break;
            }
            // This returns the shared static array, not a copy, so a caller that writes into it
            // alters the table for all later calls.
            if (bAllMaterials)
            {
                return strMaterialsAll;
            }

            List<string> listMaterials = new List<string>();
            // Filtering goes entry by entry, so a name repeated in a table, as in the China_Ixvazo
            // table, is kept or dropped in each of its copies.
            foreach (string strMat in strMaterialsAll)
            {
                if (!Program.ProgramConfig.HideMaterials.Contains(strMat))
                {
                    listMaterials.Add(strMat);
                }
            }
            // Pads with "....." until two entries exist. Example: Canada's table has two names, so
            // hiding one leaves [name, "....."] and hiding both leaves ["....." , "....."]. A
            // result that already has two or more entries is returned as filtered.
            while (listMaterials.Count < 2)
            {
                listMaterials.Add(".....");
            }
            return listMaterials.ToArray();
        }
        #endregion

        #region GetIndicationList
        /// <summary>
        /// Builds the indication list. The customer group is checked before the UI language, so
        /// USA, Canada, China_Ixvazo, Japan_Veldetia, ValteRio and Deutschland ignore Language.
        /// Only the remaining groups choose Spanish, Italian, French or the default list by
        /// language. Unlike GetMaterialList, no padding is added, so the result can be empty.
        /// </summary>
        public static string[] GetIndicationList(bool bAllIndications, int Quadrant)
        {
            // The base table is copied into a new list, so the appends below never change the
            // static arrays.
            List<string> listIndis = new List<string>();

            if (Program.CustomerGroup == CustomerGroup.USA)
            {
                listIndis.AddRange(strVersorgungUSA);
            }
            else if (Program.CustomerGroup == CustomerGroup.Canada)
            {
                listIndis.AddRange(strVersorgungCanada);
            }
            else if (Program.CustomerGroup == CustomerGroup.China_Ixvazo)
            {
                listIndis.AddRange(strVersorgungChina);
            }
            else if (Program.CustomerGroup == CustomerGroup.Japan_Veldetia)
            {
                listIndis.AddRange(strVersorgungVeldetiaJapan);
            }
            else if (Program.CustomerGroup == CustomerGroup.ValteRio)
            {
                listIndis.AddRange(strVersorgungRU);
            }
            else if (Program.CustomerGroup == CustomerGroup.Deutschland)
            {
                listIndis.AddRange(strVersorgungDeu);
            }
            else if (Program.ProgramConfig.Language == "es-ES")
            {
                listIndis.AddRange(strVersorgungSpan);
            }
            else if (Program.ProgramConfig.Language == "it-IT")
            {
                listIndis.AddRange(strVersorgungItal);
            }
            else if (Program.ProgramConfig.Language == "fr-FR")
            {
                listIndis.AddRange(strVersorgungFra);
            }
            else
            {
                listIndis.AddRange(strVersorgung);
            }

            // RPD can show up in General, Deutschland, France:

            if (Program.CustomerGroup == CustomerGroup.Deutschland ||
                Program.CustomerGroup == CustomerGroup.France_TORDATRA ||
                Program.CustomerGroup == CustomerGroup.France_JALNEVIA ||
                Program.CustomerGroup == CustomerGroup.France_SOLMENIX ||
                Program.CustomerGroup == CustomerGroup.General)
            {
                // Quadrant 0, 3 or 4 appends RPD_L here, and 0, 1 or 2 appends RPD_U in the next
                // block. So Quadrant 0 gets both, in that order, and any value outside 0–4 gets
                // neither. Only Deutschland, the three France groups and General reach either
                // switch.
                switch (Quadrant)
                {
                    case 0:
                    case 3:
                    case 4:
                        listIndis.Add("RPD_L = Mandibular RPD");
                        break;
                    default:
                        break;
                }
            }

            if (Program.CustomerGroup == CustomerGroup.Deutschland ||
                Program.CustomerGroup == CustomerGroup.France_TORDATRA ||
                Program.CustomerGroup == CustomerGroup.France_JALNEVIA ||
                Program.CustomerGroup == CustomerGroup.France_SOLMENIX ||
                Program.CustomerGroup == CustomerGroup.General)
            {
                switch (Quadrant)
                {
                    case 0:
                    case 1:
                    case 2:
                        listIndis.Add("RPD_U = Maxillary RPD");
                        break;
                    default:
                        break;
                }
            }

            // Deutschland and General get the bilingual splint label and the three France groups
            // get the French one. The two sets don't overlap, so at most one SPL entry is added,
            // and it is the last append. Example: General with fr-FR and Quadrant 1 gets the
            // French base list, then RPD_U, then "SPL = Splint / Aufbissschiene".
            if (Program.CustomerGroup == CustomerGroup.Deutschland ||
                Program.CustomerGroup == CustomerGroup.General)
            {
                listIndis.Add("SPL = Splint / Aufbissschiene");
            }

            if (Program.CustomerGroup == CustomerGroup.France_TORDATRA ||
                Program.CustomerGroup == CustomerGroup.France_JALNEVIA ||
                Program.CustomerGroup == CustomerGroup.France_SOLMENIX)
            {
                listIndis.Add("SPL = Gouttière");
            }

            // With bAllIndications, the RPD and splint entries appended above are returned too,
            // unfiltered.
            if (bAllIndications)
            {
                return listIndis.ToArray();
            }

            List<string> listInd = new List<string>();
            foreach (string ind in listIndis)
            {
                // Hiding runs after the appends, so HideIndications can also remove an RPD or
                // splint entry listed by its text, such as "SPL = Gouttière".
                if (!Program.ProgramConfig.HideIndications.Contains(ind))
                {
                    listInd.Add(ind);
                }
            }
            return listInd.ToArray();
        }
        #endregion

        /// <summary>
        /// The three country arrays are exposed as they are; no method in this class picks among
        /// them by customer group.
        /// </summary>
        public static string[] Countries
        {
            get { return strCountries; }
            set { strCountries = value; }
        }
        public static string[] CountriesUSA
        {
            get { return strCountriesUSA; }
            set { strCountriesUSA = value; }
        }
        public static string[] CountriesRU
        {
            get { return strCountriesRU; }
            set { strCountriesRU = value; }
        }

        /// <summary>
        /// Returns true when the name contains any of six substrings, compared case-sensitively.
        /// This check is broader than Colors: a name accepted here by a short substring that
        /// matches none of the more specific checks in Colors still gets the default shade list
        /// there. A null argument throws, since Contains is called on it.
        /// </summary>
        public static bool IsMaterialWithColor(string strMaterialAndColor)
        {
            if (strMaterialAndColor.Contains("e.max") ||
                strMaterialAndColor.Contains("TORDATRA Zirkon") ||
                strMaterialAndColor.Contains("BeCe CAD Zirkon+") ||
                strMaterialAndColor.Contains("KATANA ZR") ||
                strMaterialAndColor.Contains("Varseo") ||
                strMaterialAndColor.Contains("TORDATRA PMMA Multicolor"))
                return true;
            return false;
        }
        /// <summary>
        /// Tests substrings in a fixed order and returns the first matching shade array, so a name
        /// containing two tested substrings takes the earlier branch. Every path returns an array:
        /// any unmatched name, including one that IsMaterialWithColor rejects, gets strColorVita.
        /// The array returned is the shared static one.
        /// </summary>
        public static string[] Colors(string strMaterial)
        {
            if (strMaterial.Contains("TORDATRA PMMA Multicolor"))
                return strColorTordatraPMMA;
            if (strMaterial.Contains("KATANA ZR STML"))
                return strColorKatanaZrStml;
        
            if (strMaterial.Contains("IPS e.max CAD HT") ||
                strMaterial.Contains("IPS e.max CAD LT (SU)"))
            {
                // Only USA and Canada get the extended arrays, which repeat the regular shades and
                // add BL entries: four here and one in the next branch. Every other group gets the
                // regular list.
                if (Program.CustomerGroup == CustomerGroup.USA ||
                    Program.CustomerGroup == CustomerGroup.Canada)
                {
                    return strColorIPSemaxHT_LT_USA;
                }
                return strColorVita;
            }
            if (strMaterial.Contains("IPS e.max CAD LT (MU)") )
            {
                if (Program.CustomerGroup == CustomerGroup.USA ||
                    Program.CustomerGroup == CustomerGroup.Canada)
                {
                    return strColorIPSemaxLT_MU_USA;
                }
                return strColorIPSemaxLT_MU;
            }
            if (strMaterial.Contains("IPS e.max CAD MO") )
                return strColorIPSemaxMO;
        
            // Only the LT and ST Multi variants of this name have their own lists. The plain ST
            // name found in the material tables matches neither check and falls to strColorVita.
            if (strMaterial.Contains("TORDATRA Zirkon LT"))
                return strColorZirkonLT;
            if (strMaterial.Contains("TORDATRA Zirkon ST Multi"))
                return strColorVitaSTmulti;
            if (strMaterial.Contains("BeCe CAD Zirkon+"))
                return strColorZirkonPlus;
            // Each of these two checks needs both substrings, so a name with the first part but
            // neither second part gets strColorVita. The matching name in the material tables
            // contains "Crown", so it takes the second branch.
            if (strMaterial.Contains("VarseoSmile") && strMaterial.Contains("Temp"))
                return strColorVarseoTemp;
            if (strMaterial.Contains("VarseoSmile") && strMaterial.Contains("Crown"))
                return strColorVarseoCrown;
        
            return strColorVita;
        }

        /// <summary>
        /// Every shade array starts with the same "???" entry, so the shade names begin at index 1
        /// in each.
        /// </summary>
        private static string[] strColorVita = new string[]{
			"???",
            "A1", "A2", "A3", "A3,5",  "A4",
			"B1", "B2", "B3", "B4",
            "C1", "C2", "C3", "C4",
            "D2", "D3", "D4"};

        private static string[] strColorVitaSTmulti = new string[]{
			"???",
            "A1 Multi", "A2 Multi", "A3 Multi", "A3,5 Multi", "A4 Multi",
			"B1 Multi", "B2 Multi", "B3 Multi", "B4 Multi",
            "C1 Multi", "C2 Multi", "C3 Multi", "C4 Multi",
            "D2 Multi", "D3 Multi", "D4 Multi"};

        /// <summary>
        /// A shorter list than strColorVita, with no A4, B3, B4, C3, C4, D3 or D4.
        /// </summary>
        private static string[] strColorIPSemaxLT_MU = new string[]{
			"???",
            "A1", "A2", "A3", "A3,5",
			"B1", "B2",
            "C1", "C2",
            "D2" };

        private static string[] strColorZirkonLT = new string[]{
			"???",
            "LT01", "LT02", "LT03", "LT04", "LT05"};

        private static string[] strColorKatanaZrStml = new string[]{
			"???",
            "A1", "A2", "A3", "A3,5",  "A4",
			"B1", "B2", "B3",
            "C1", "C2", "C3",
            "D2", "D3"};

        private static string[] strColorIPSemaxHT_LT_USA = new string[]{
			"???",
            "A1", "A2", "A3", "A3,5",  "A4",
			"B1", "B2", "B3", "B4",
            "C1", "C2", "C3", "C4",
            "D2", "D3", "D4",
            "BL1", "BL2", "BL3", "BL4" };

        private static string[] strColorIPSemaxLT_MU_USA = new string[]{
			"???",
            "A1", "A2", "A3", "A3,5",
			"B1", "B2",
            "C1", "C2",
            "D2",
            "BL2" };

        private static string[] strColorIPSemaxMO = new string[]{
			"???",
            "0",  "1",  "2",  "3",  "4"};

        private static string[] strColorTordatraPMMA = new string[]{
			"???",
            "M01", "M02", "M03"};
        
        private static string[] strColorZirkonPlus = new string[]{
			"???",
            "LL0", "LL1", "LL2", "LL3", "LL4"};
        
        private static string[] strColorVarseoTemp = new string[]{
			"???",
            "A2", "A3", "C2"};

        private static string[] strColorVarseoCrown = new string[]{
			"???",
            "A1", "A2", "A3", "B1", "B3", "C2", "D3"};

        /// <summary>
        /// Default table for Test, General, Deutschland and any group without a case in
        /// GetMaterialList. The France table below is not a superset of this one: it adds variants
        /// and lacks one entry of this list.
        /// </summary>
        private static string[] strMaterial = new string[]{
            "Wirobond C+", "TORDATRA Zirkon LT", "TORDATRA Zirkon ST", "TORDATRA Zirkon ST Multi",
            "KATANA ZR UTML", "KATANA ZR STML", "TORDATRA PMMA Multicolor", "Wirobond M+", "Wirobond MI+",
            "Bio PontoStar++", "BioPontoStar XL", "BioPlatinLloyd", "Platin Lloyd 100",
            "TordatraStar", "AuroLloyd KF", "ECO dOr", "TordatraPal 300", "PontoLloyd G", "PontoLloyd P", "PlatinLloyd M", "TordatraPal S",
            "TORDATRA EcoLine K", "TORDATRA EcoLine LFC", "TordatraStar LFC", "TORDATRA EcoLine AU",
            "IPS e.max CAD HT", "IPS e.max CAD LT (SU)", "IPS e.max CAD LT (MU)", "IPS e.max CAD MO",
            "TORDATRA PMMA Splint E", "TORDATRA PMMA Splint", "VarseoSmile-Crown-plus", "WIRONIUM RP", "WIRONIUM RP polished"};

        private static string[] strMaterialTORDATRAFrance = new string[]{
            "Wirobond C+", "Wirobond C+ Unfinished", "TORDATRA Zirkon LT", "TORDATRA Zirkon ST", "TORDATRA Zirkon ST Multi",
            "KATANA ZR UTML", "KATANA ZR STML", "TORDATRA PMMA Multicolor", "Wirobond M+", "Bio PontoStar++", "BioPontoStar XL", "BioPlatinLloyd", "Platin Lloyd 100",
            "TordatraStar", "AuroLloyd KF", "ECO dOr", "TordatraPal 300", "PontoLloyd G", "PontoLloyd P", "PlatinLloyd M", "TordatraPal S",
            "TORDATRA EcoLine K", "TORDATRA EcoLine LFC", "TordatraStar LFC", "TORDATRA EcoLine AU",
            "WIRONIUM RP", "WIRONIUM RP prepolished", "WIRONIUM RP polished",
            "IPS e.max CAD HT", "IPS e.max CAD LT (SU)", "IPS e.max CAD LT (MU)", "IPS e.max CAD MO",
            "TORDATRA PMMA Splint E", "TORDATRA PMMA Splint", "VarseoSmile-Crown-plus"};

        private static string[] strMaterialUSA = new string[]{
            "TordatraPal+",
            "TordatraPal+ Unfinished",
			"Wirobond C+",
            "Wirobond C+ Unfinished"};

        private static string[] strMaterialCanada = new string[]{
            "TordatraPal+",
			"Wirobond C+"};

        /// <summary>
        /// One name is repeated five times after the first entry, and GetMaterialList returns all
        /// six entries.
        /// </summary>
        private static string[] strMaterialChina = new string[]{
            "Wirobond C+",
            "BeCe CAD Zirkon+",
            "BeCe CAD Zirkon+",
            "BeCe CAD Zirkon+",
            "BeCe CAD Zirkon+",
            "BeCe CAD Zirkon+"};

        /// <summary>
        /// Its second entry is the same "....." text that GetMaterialList pads with, so the
        /// unfiltered table already has two entries.
        /// </summary>
        private static string[] strMaterialVeldetiaJapan = new string[]{
            "Veldetia BELLEZZA Titanium",
            "....."};

        /// <summary>
        /// Used only for Deutschland. Compared with strVersorgung, it adds primary and secondary
        /// telescopic, band, retainer and connector entries.
        /// </summary>
        private static string[] strVersorgungDeu = new string[]{
            "K     = Anatomical Crown",
			"KM  = Reduced Crown",
			"TK   = Telescopic Crown",
            "TKP = Primary Telescopic Crown",
            "TKS = Secondary Telescopic Crown",
			"BK   = Anatomical Pontic",
			"BM  = Reduced Pontic",
			"I      = Inlay",
			"V    = Onlay / Veneer",
            "IA   = NT-Trading Abutment",
            "SBS = Secondary Bar Structure",
            "BA = Band (orthod/KFO)",
            "RE = Retainer",
            "CON = Connector (orthod/KFO))",
			"PC  = Post & Core"};

        /// <summary>
        /// Default indication list, used when no customer-group branch applies and Language is none
        /// of es-ES, it-IT or fr-FR.
        /// </summary>
        private static string[] strVersorgung = new string[]{
            "K   = Anatomical Crown",
			"KM = Reduced Crown",
			"TK = Telescopic Crown",
			"BK = Anatomical Pontic",
			"BM = Reduced Pontic",
			"I     = Inlay",
			"V    = Onlay / Veneer",
			"IA  = NT-Trading Abutment",
            "SBS = Secondary Bar Structure",
			"PC = Post & Core"};

        /// <summary>
        /// Chosen by the language fr-FR, not by the France groups. A France group with another
        /// language gets a different base list but still receives the French splint entry.
        /// </summary>
        private static string[] strVersorgungFra = new string[]{
            "K   = Couronne anatomique",
			"KM = Chape",
			"TK = Telescopic Crown",
			"BK = Pontique de couronne",
			"BM = Pontique",
			"I     = Inlay",
			"V    = Onlay / Veneer",
			"IA  = Chape sur embase",
			"BA = Bague (ortho)",
			"RE = Appui lingual (ortho)",
			"CON = Connecteur lingual (ortho)",
			"PC = Inlay Core"};

        private static string[] strVersorgungItal = new string[]{
            "K   = Corona  Anatomica",
			"KM = Cappetta",
			"TK = Corona Telescopica",
			"BK = Intermedio Anatomico",
			"BM = Intermedio",
			"I     = Inlay",
			"V    = Onlay / Veneer",
			"IA  = NT-Trading Abutment",
            "SBS = Secondary Bar Structure",
			"PC = Post & Core"};

        private static string[] strVersorgungSpan = new string[]{
            "K   = Corona Antómica",
            "KM = Cófia",
            "TK = Corona Telescópica",
            "BK = Póntico Anatómico",
            "BM = Póntico",
            "I     = Inlay",
            "V    = Corona parcial / Veneer",
            "IA  = NT-Trading Abutment",
            "SBS = Secondary Bar Structure",
            "PC = Poste y muñón"};
        private static string[] strVersorgungUSA = new string[]{
            "K   = Anatomical Crown",
            "KM = Coping",
            "BK = Anatomical Pontic",
            "BM = Reduced Pontic"}; 
        private static string[] strVersorgungCanada = new string[]{
            "K   = Anatomical Crown",
            "KM = Coping",
            "BK = Anatomical Pontic",
            "BM = Reduced Pontic"};
        private static string[] strVersorgungChina = new string[]{
            "K   = Anatomical Crown",
            "KM = Coping",
            "BK = Anatomical Pontic",
            "BM = Reduced Pontic"};

        /// <summary>
        /// Single entry. Japan_Veldetia skips the RPD and splint appends, so its indication list
        /// has at most this one entry.
        /// </summary>
        private static string[] strVersorgungVeldetiaJapan = new string[]{
            "AF = TORDATRA CADAbut Full"};

        private static string[] strCountries = new string[]{
            "Deutschland", "Österreich", "España", "Italia", "France", "Belgique / België", "Bulgaria",
            "Ceská republika", "Danmark", "Eesti", "Éire / Ireland", "Elláda / Greece", "Hrvatska / Croatia",
            "Kýpros / Cyprus", "Latvija / Latvia", "Lietuva / Lithuania", "Luxembourg", "Magyarország / Hungary",
            "Malta", "Nederland", "Polska", "Portugal", "România", "Slovenija / Slovenia", "Slovensko / Slovakia",
            "Suomi / Finland", "Sverige / Sweden", "United Kingdom", "Japan", "China"};

        private static string[] strCountriesUSA = new string[]{
            "USA", "Canada"};

        /// <summary>
        /// The only material for ValteRio, so GetMaterialList pads the filtered result with "....."
        /// to two entries.
        /// </summary>
        private static string[] strMaterialRU = new string[]{
			"BeCe CAD Zirkon+"};

    /// <summary>
    /// Used for ValteRio. Its AD entry appears in no other indication list.
    /// </summary>
    private static string[] strVersorgungRU = new string[]{
            "K   = анатомическая коронка",
            "KM = редуцированная коронка",
            "BK = анатомический понтек",
            "BM = редуцированный понтек",
            "AD = TORDATRA CADAbut Duo (двойные абатменты)",
            "AF = TORDATRA CADAbut Full (полные абатменты)"};

        private static string[] strCountriesRU = new string[]{
            "Росси́я"};
        /// <summary>
        /// Value type holding seven strings for one abutment kit. Assignment copies all of them,
        /// and the properties read and write the backing fields without any checks.
        /// </summary>
        public struct TORDATRAAbutmentKit
        {
            private string strType;
            private string strSystemName;
            private string strDurchmesser;
            private string strMaterialID;
            private string strFarbe;
            private string strAbutmentKitID;
            private string strVersorgungstypAX;

            /// <summary>
            /// Takes all seven values in field order. No value is checked, so null strings are
            /// stored as given.
            /// </summary>
            public TORDATRAAbutmentKit(string aType, string SystemName, string Durchmesser, 
                                    string MaterialID, string Farbe, string AbutmentKitID,
                                    string VersorgungstypAX)
            {
                strType = aType;
                strSystemName = SystemName;
                strDurchmesser = Durchmesser;
                strMaterialID = MaterialID;
                strFarbe = Farbe;
                strAbutmentKitID = AbutmentKitID;
                strVersorgungstypAX = VersorgungstypAX;
            }
            public string aType
            {
                get
                {
                    return strType;
                }
                set
                {
                    strType = value;
                }
            }
            public string SystemName
            {
                get
                {
                    return strSystemName;
                }
                set
                {
                    strSystemName = value;
                }
            }
            public string Durchmesser
            {
                get
                {
                    return strDurchmesser;
                }
                set
                {
                    strDurchmesser = value;
                }
            }
            public string MaterialID
            {
                get
                {
                    return strMaterialID;
                }
                set
                {
                    strMaterialID = value;
                }
            }
            public string Farbe
            {
                get
                {
                    return strFarbe;
                }
                set
                {
                    strFarbe = value;
                }
            }
            public string AbutmentKitID
            {
                get
                {
                    return strAbutmentKitID;
                }
                set
                {
                    strAbutmentKitID = value;
                }
            }
            public string VersorgungstypAX
            {
                get
                {
                    return strVersorgungstypAX;
                }
                set
                {
                    strVersorgungstypAX = value;
                }
            }
        }
        
        /// <summary>
        /// Same values as TORDATRAAbutmentKit plus Position; the two structs share no code and do
        /// not convert into each other.
        /// </summary>
        public struct SelectedTORDATRAAbutmentKit
        {
            private string strPosition;
            private string strType;
            private string strSystemName;
            private string strDurchmesser;
            private string strMaterialID;
            private string strFarbe;
            private string strAbutmentKitID;
            private string strVersorgungstypAX;

            /// <summary>
            /// Position is the second parameter, after aType, which differs from the field order.
            /// Callers passing arguments positionally must keep this order.
            /// </summary>
            public SelectedTORDATRAAbutmentKit(string aType, string Position, string SystemName, string Durchmesser, 
                                            string MaterialID, string Farbe, string AbutmentKitID,
                                            string VersorgungstypAX)
            {
                strType = aType;
                strPosition = Position;
                strSystemName = SystemName;
                strDurchmesser = Durchmesser;
                strMaterialID = MaterialID;
                strFarbe = Farbe;
                strAbutmentKitID = AbutmentKitID;
                strVersorgungstypAX = VersorgungstypAX;
            }
            /// <summary>
            /// Copies all eight values, which plain struct assignment would also do since every
            /// field is a string. Farbe is read from the private field directly, which gives the
            /// same value as the property.
            /// </summary>
            public SelectedTORDATRAAbutmentKit(Defines.SelectedTORDATRAAbutmentKit source)
            {
                strType = source.aType;
                strPosition = source.Position;
                strSystemName = source.SystemName;
                strDurchmesser = source.Durchmesser;
                strMaterialID = source.MaterialID;
                strFarbe = source.strFarbe;
                strAbutmentKitID = source.AbutmentKitID;
                strVersorgungstypAX = source.VersorgungstypAX;
            }
            public string Position
            {
                get
                {
                    return strPosition;
                }
                set
                {
                    strPosition = value;
                }
            }
            public string aType
            {
                get
                {
                    return strType;
                }
                set
                {
                    strType = value;
                }
            }
            public string SystemName
            {
                get
                {
                    return strSystemName;
                }
                set
                {
                    strSystemName = value;
                }
            }
            public string Durchmesser
            {
                get
                {
                    return strDurchmesser;
                }
                set
                {
                    strDurchmesser = value;
                }
            }
            public string MaterialID
            {
                get
                {
                    return strMaterialID;
                }
                set
                {
                    strMaterialID = value;
                }
            }
            public string Farbe
            {
                get
                {
                    return strFarbe;
                }
                set
                {
                    strFarbe = value;
                }
            }
            public string AbutmentKitID
            {
                get
                {
                    return strAbutmentKitID;
                }
                set
                {
                    strAbutmentKitID = value;
                }
            }
            public string VersorgungstypAX
            {
                get
                {
                    return strVersorgungstypAX;
                }
                set
                {
                    strVersorgungstypAX = value;
                }
            }
        }
    }
}
