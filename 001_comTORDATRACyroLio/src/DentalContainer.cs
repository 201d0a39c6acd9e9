/*
 * Collects the models of a dental order into ModelElements and links each model to the STL files
 * found next to the chosen input STL. There are three sources: a 3Shape order XML with its DCM
 * files (GetJobData), an Exocad project with its info files (GetJobDataExocad), or a 3Shape .3OX
 * file (GetJobData3Shape). GetJobData also derives a name prefix and three digit-counter
 * positions. SortSTLFiles uses these to group the folder's STL files; the counters start at zero,
 * and a zero counter switches its grouping off. SortSTLFiles builds each grouping on its own list
 * (ModelElementsPrev, Next or Last), applies merge rules from ReadTORDATRAMerger and hands every
 * group to STLListeEinemModellZuweisen. The chosen list is then copied back into ModelElements.
 * Whenever grouping or assignment fails, OnlyOneDummyModel replaces all models with one dummy that
 * owns the input STL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace com.TORDATRA.CyroLio
{
    /// <summary>
    /// One instance holds one order's models and the naming data derived from its STL files.
    /// GetJobData, GetJobDataExocad and GetJobData3Shape append to ModelElements without clearing
    /// it. Only OnlyOneDummyModel and the RebuildList calls inside SortSTLFiles empty it.
    /// </summary>
    class DentalContainer
    {
        /// <summary>
        /// Set to true by GetJobData3Shape once its input has passed the file checks; nothing in
        /// this class sets it back to false.
        /// </summary>
        public bool bIs3OX;
        /// <summary>
        /// Set to true by GetJobDataExocad after the file-count checks and before any info file is
        /// read, so it stays true even when that method later returns false for a missing STL.
        /// </summary>
        public bool bIsExocad;
        /// <summary>
        /// The STL that SortSTLFiles or OnlyOneDummyModel was last called with. The dummy fallback
        /// in STLListeEinemModellZuweisen always reuses this value, not the files it was given.
        /// </summary>
        private string strSTLInputFile;
        /// <summary>
        /// Path of the single order XML that GetJobData found and read; it stays empty when no
        /// single match exists.
        /// </summary>
        private string strXMLFile;
        /// <summary>
        /// Name prefix shared by related STL files, used as the start of the *.stl search pattern
        /// in GetJobData and SortSTLFiles. The constructor leaves it null. String concatenation
        /// treats null as empty, so on the first search every .stl file matches.
        /// </summary>
        private string strWortStamm;
        /// <summary>
        /// Start index of the last digit run inside the prefix. Together with iLenCounterPrev it
        /// marks the Prev counter; a start of zero switches the Prev grouping off in SortSTLFiles.
        /// </summary>
        private int iPosCounterPrev;
        /// <summary>
        /// Start of the first digit run after the prefix, which is the Next counter.
        /// </summary>
        private int iPosCounterNext;
        /// <summary>
        /// Start of the last digit run of the whole file name, which is the Last counter. It is
        /// kept only when it begins after the Next counter ends; otherwise it is zero.
        /// </summary>
        private int iPosCounterLast;
        /// <summary>
        /// Lengths of the three counters. CounterPrevPart, CounterNextPart and CounterLastPart cut
        /// Substring(pos, len) with them, so names shorter than pos + len are filtered out before
        /// those keys are used.
        /// </summary>
        private int iLenCounterPrev;
        private int iLenCounterNext;
        private int iLenCounterLast;
        private string strPatientLastName;
        private string strOrderComments;
        private string strOrderImportance;

        /// <summary>
        /// Working list of models. Each SortSTLFiles pass temporarily replaces its content with
        /// copies from one counter list and restores it afterwards.
        /// </summary>
        public ArrayList ModelElements;
        /// <summary>
        /// Result of the grouping by the Prev counter; the Next and Last lists below work the same
        /// way. After a grouping, each holds one model per STL group, made of stripped copies or
        /// dummy_N models when the counts differed.
        /// </summary>
        public ArrayList ModelElementsPrev;
        public ArrayList ModelElementsNext;
        public ArrayList ModelElementsLast;
        /// <summary>
        /// Merge rules read from TORDATRAMerger.xml. SortSTLFiles checks them for every group of
        /// two or more files before merging the whole group.
        /// </summary>
        public ArrayList alTORDATRAMerger;

        public bool bMergerWaitForInput;

        /// <summary>
        /// Filled by Get3ShapeConf from the control panel configuration. Inside GetJobData, a
        /// parameter of the same name hides this field.
        /// </summary>
        private string strOrderDirectory;
        private string strManufacturingDataDirectory;

        /// <summary>
        /// Empties To, then appends a new ModelElement built by the copy constructor from each
        /// element of From, keeping their order. Passing the same list as both arguments leaves it
        /// empty, because Clear runs before the loop reads From.
        /// </summary>
        public void RebuildList(ArrayList From, ArrayList To)
        {
            To.Clear();
            foreach (ModelElement actElement in From)
                To.Add(new ModelElement(actElement));
        }

        public string ManufacturingDataDirectory
        {
            get { return strManufacturingDataDirectory; }
            set { strManufacturingDataDirectory = value; }
        }

        public string OrderDirectory
        {
            get { return strOrderDirectory; }
            set { strOrderDirectory = value; }
        }

        /// <summary>
        /// Starts with empty lists and empty strings. strWortStamm, strPatientLastName and
        /// strOrderComments stay null and the counter lengths stay zero until a loader sets them.
        /// </summary>
        public DentalContainer()
        {
            strSTLInputFile = "";
            strXMLFile = "";
            iPosCounterPrev = 0;
            iPosCounterNext = 0;
            iPosCounterLast = 0;
            ModelElements = new ArrayList();
            ModelElementsPrev = new ArrayList();
            ModelElementsNext = new ArrayList();
            ModelElementsLast = new ArrayList();
            alTORDATRAMerger = new ArrayList();
            bMergerWaitForInput = false;
            strManufacturingDataDirectory = "";
            strOrderDirectory = "";
            strOrderImportance = "";
        }

        public string PatientLastName
        {
            get { return strPatientLastName; }
            set { strPatientLastName = value; }
        }

        public string OrderComments
        {
            get { return strOrderComments; }
            set { strOrderComments = value; }
        }

        /// <summary>
        /// Holds the raw OrderImportance text of a .3OX order, but only Normal or High after
        /// GetJobDataExocad.
        /// </summary>
        public string OrderImportance
        {
            get { return strOrderImportance; }
            set { strOrderImportance = value; }
        }

        /// <summary>
        /// Looks up the 3Shape control panel folder in the registry, then reads OrderDirectory and
        /// ManufacturingDataDirectory from its customization XML. It returns the order directory,
        /// or an empty string when the registry key or a configuration file is missing.
        /// </summary>
        public string Get3ShapeConf()
        {
            string Confdir = "";
            string NameConfigFile;

            // Only the registry access sits inside this try. Exceptions from loading or querying
            // the XML files below reach the caller.
            try
            {
                // The plain path is tried first and the Wow6432Node path second. If neither key
                // exists, the method returns an empty string without touching the directory
                // properties.
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\3Shape\\DentalUpgrade");

                if (key != null)
                {
                    // A key without a DentalControlPanelDir value leaves Confdir null. The
                    // concatenations below treat that as empty, so the file names are then looked
                    // up relative to the working directory.
                    Confdir = (string)key.GetValue("DentalControlPanelDir");
                    key.Close();
                }
                else
                {
                    key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\Wow6432Node\\3Shape\\DentalUpgrade", false);
                    if (key != null)
                    {
                        Confdir = (string)key.GetValue("DentalControlPanelDir");
                        key.Close();
                    }
                    else
                        return "";
                }
            }
            catch (Exception Ex)
            {
                Program.ExceptionLogging(Ex);
                return "";
            }

            // Confdir is joined without a separator, so the registry value has to end with a
            // backslash for the path to point inside that folder.
            NameConfigFile = Confdir + "ControlPanelCustomization.xml";
            if (!File.Exists(NameConfigFile))
            {
                // Fallback: DSAppCustomization.xml names the root configuration folder, and the
                // control panel file is expected in its Dental System Control Panel subfolder.
                NameConfigFile = Confdir + "DSAppCustomization.xml";
                if (!File.Exists(NameConfigFile))
                    return "";

                XmlDocument xmldoc = new XmlDocument();
                // With the resolver set to null, Load does not fetch external DTDs or entities
                // referenced by the file.
                xmldoc.XmlResolver = null;
                xmldoc.Load(NameConfigFile);

                // Takes the Folder property's second attribute by position, not by name. If the
                // node is absent, SelectSingleNode returns null and this access throws out of the
                // method.
                NameConfigFile = xmldoc.DocumentElement.SelectSingleNode("Object[@name='MainObject']/Object[@name='RootConfigFolder']/Property[@name='Folder']").Attributes[1].Value;
                NameConfigFile += "Dental System Control Panel\\ControlPanelCustomization.xml";

                if (!File.Exists(NameConfigFile))
                    return "";
            }

            XmlDocument xmldoc1 = new XmlDocument();
            xmldoc1.XmlResolver = null;
            xmldoc1.Load(NameConfigFile);

            // If several OrderDirectory objects exist, the last one wins. Each value comes from
            // the value attribute of the object's first child. When none exists, the property
            // keeps its earlier value, and that value is what the method returns.
            foreach (XmlNode node1 in xmldoc1.DocumentElement.SelectNodes("Object[@name='MainObject']/Object[@name='OrderDirectory']"))
            {
                OrderDirectory = node1.FirstChild.Attributes["value"].Value;
            }

            foreach (XmlNode node1 in xmldoc1.DocumentElement.SelectNodes("Object[@name='MainObject']/Object[@name='ManufacturingDataDirectory']"))
            {
                ManufacturingDataDirectory = node1.FirstChild.Attributes["value"].Value;
            }

            return OrderDirectory;
        }

        /// <summary>
        /// Derives the file-name prefix and the three counter positions from the chosen STL. Then,
        /// when the STL's parent folder also exists under the order directory, it reads that
        /// order's XML: patient, comments, models and their teeth, plus facet counts from the DCM
        /// files when there are several models. Any exception is logged and ends the method,
        /// keeping whatever was read so far.
        /// </summary>
        public void GetJobData(string strSTLFileName, string strOrderDirectory)
        {
            try
            {
                // Starts above any plausible name length, so the loop below can lower it to the
                // shortest remaining STL name.
                int iMinSTLLength = 200;

                string strSTLPath = Path.GetDirectoryName(strSTLFileName);

                // Alle stl im Verzeichnis ?
                ArrayList alSTL = new ArrayList(Directory.GetFiles(strSTLPath, strWortStamm + "*.stl"));

                // alle TORDATRAMerge-Files entfernen
                for (int i = 0; i < alSTL.Count; i++)
                {
                    // Drops names under three characters and earlier merge outputs; i-- keeps the
                    // index on the element that slid into the removed slot. Example: remaining
                    // names of length 12, 9 and 15 leave iMinSTLLength at 9.
                    int stllength = Path.GetFileNameWithoutExtension((string)alSTL[i]).Length;
                    if (stllength < 3 || Path.GetFileNameWithoutExtension((string)alSTL[i]).ToUpper().Contains("TORDATRAMERGE"))
                        alSTL.RemoveAt(i--);
                    else if (stllength < iMinSTLLength)
                        iMinSTLLength = stllength;
                }

                // The prefix is rebuilt from scratch here; the search pattern above still used the
                // value from any earlier call.
                strWortStamm = "";

                // The STL's parent folder is treated as the order name, and it becomes the prefix
                // when the STL name contains it.
                string strOrderNameParent = Directory.GetParent(strSTLFileName).ToString();

                if (strOrderNameParent.LastIndexOf("\\") > 0)
                {
                    strOrderNameParent = strOrderNameParent.Substring(strOrderNameParent.LastIndexOf("\\") + 1);
                    if (Path.GetFileNameWithoutExtension(strSTLFileName).Contains(strOrderNameParent))
                        strWortStamm = strOrderNameParent;
                    // Reading character 3 needs a name of at least four characters. A shorter name
                    // throws, which the catch at the end of this method logs, and the method
                    // stops. A name shorter than the folder name cannot hold it as its stem.
                    if (Path.GetFileNameWithoutExtension(strSTLFileName).Substring(3, 1) == "." && Path.GetFileNameWithoutExtension(strSTLFileName).Length >= strOrderNameParent.Length)
                        strWortStamm = strOrderNameParent;
                    // strOrderDirectory is concatenated with the folder name directly, so it has
                    // to end with a separator. If that order folder is missing, the order name is
                    // cleared and the XML part is skipped, while a prefix already taken from it
                    // stays.
                    if (!Directory.Exists(strOrderDirectory + strOrderNameParent))
                        strOrderNameParent = "";
                }
                else
                    strOrderNameParent = "";

                string numbers = "0123456789";

                if (strWortStamm != "")
                {
                    // Counter Nummer in suffix ?
                    string suffix = Path.GetFileNameWithoutExtension(strSTLFileName).Substring(strWortStamm.Length);
                    // Separators between prefix and suffix are trimmed, so IndexOf finds where the
                    // real suffix starts. An empty suffix leaves the Next start at the prefix
                    // length and its length at zero.
                    suffix = suffix.TrimStart(new char[] { '_', '-' });
                    iPosCounterNext = Path.GetFileNameWithoutExtension(strSTLFileName).IndexOf(suffix, strWortStamm.Length);
                    iLenCounterNext = 0;
                    // The first loop steps over non-digits to the first digit of the suffix, and
                    // the second counts the digits that follow. Example: prefix Order12, name
                    // Order12_Model3a. The suffix Model3a starts at 8, five letters move the start
                    // to 13, and one digit gives length 1.
                    int iCounter = 0;
                    for (; iCounter < suffix.Length; iCounter++)
                    {
                        if (suffix.IndexOfAny(numbers.ToCharArray(), iCounter, 1) != -1)
                            break;
                        iPosCounterNext++;
                    }
                    for (; iCounter < suffix.Length; iCounter++)
                    {
                        if (suffix.IndexOfAny(numbers.ToCharArray(), iCounter, 1) == -1)
                            break;
                        iLenCounterNext++;
                    }

                    // The Prev counter is the last digit run inside the prefix. The first loop
                    // walks back to its last digit; the second walks over the run, recording its
                    // start. Example: Order12 gives start 5 and length 2. A prefix without digits
                    // leaves both at zero.
                    iPosCounterPrev = 0;
                    iLenCounterPrev = 0;
                    for (iCounter = strWortStamm.Length - 1; iCounter >= 0; iCounter--)
                    {
                        if (strWortStamm.IndexOfAny(numbers.ToCharArray(), iCounter, 1) != -1)
                            break;
                    }
                    for (; iCounter >= 0; iCounter--)
                    {
                        if (strWortStamm.IndexOfAny(numbers.ToCharArray(), iCounter, 1) == -1)
                            break;
                        iPosCounterPrev = iCounter;
                        iLenCounterPrev++;
                    }

                    // The Last counter is the final digit run of the whole name. LastIndexOfAny
                    // with a count of one tests a single character, so the loop steps back while
                    // that character is a digit, and the increment undoes the final step. A name
                    // without digits ends at zero.
                    suffix = Path.GetFileNameWithoutExtension(strSTLFileName);
                    iPosCounterLast = suffix.LastIndexOfAny(numbers.ToCharArray());
                    while (iPosCounterLast >= 0 && iPosCounterLast == suffix.LastIndexOfAny(numbers.ToCharArray(), iPosCounterLast, 1))
                        iPosCounterLast--;
                    iPosCounterLast++;
                    // The run is kept only when it starts after the Next counter ends, and its
                    // length then reaches to the end of the name. Example: Order12_Model3_Part07
                    // has Next at 13 with length 1 and Last at 19 with length 2. In
                    // Order12_Model3a the last run is the Next counter itself, so Last becomes
                    // zero.
                    if (iPosCounterLast > iPosCounterNext + iLenCounterNext)
                        iLenCounterLast = suffix.Length - iPosCounterLast;
                    else
                        iPosCounterLast = 0;
                }
                else
                {
                    // No order-name prefix exists, so one is derived from the STL name itself. The
                    // name is first shortened to the shortest name in the folder; then a trailing
                    // number, and where a letter directly precedes it the word before it, is cut
                    // off.
                    bool bNoValidSTLName;
                    strWortStamm = Path.GetFileNameWithoutExtension(strSTLFileName);
                    do
                    {
                        bNoValidSTLName = false;

                        if (strWortStamm.Length > iMinSTLLength)
                            strWortStamm = strWortStamm.Substring(0, iMinSTLLength);

                        numbers = "0123456789";
                        // Walks back over the trailing digits but never below index 0. Reaching
                        // index 0 means every character after the first is a digit, and the loop
                        // ends with no cut. A name that does not end in a digit makes the start
                        // equal the length and also ends the loop, leaving iPosCounterPrev at that
                        // length.
                        int iCounter = strWortStamm.Length - 1;
                        for (; strWortStamm.LastIndexOfAny(numbers.ToCharArray(), iCounter, 1) == iCounter && strWortStamm.LastIndexOfAny(numbers.ToCharArray(), iCounter, 1) > 0; iCounter--) ;
                        if (iCounter == 0)
                            break;
                        iPosCounterPrev = iCounter + 1;
                        if (iPosCounterPrev == strWortStamm.Length)
                            break;
                        iLenCounterPrev = strWortStamm.Length - iPosCounterPrev;

                        // Reuses the variable for the letters a to z to find the last letter. When
                        // that letter sits right before the trailing digits, the prefix is cut
                        // back to the last _ or - before it, or left whole when there is none.
                        // Otherwise the prefix ends at the digits with trailing separators
                        // trimmed. Examples: Job5_Unit12 becomes Job5, and Job5_12 also becomes
                        // Job5.
                        numbers = "abcdefghijklmnopqrstuvwxyz";
                        iCounter = strWortStamm.ToLower().LastIndexOfAny(numbers.ToCharArray());

                        if (iPosCounterPrev + iLenCounterPrev == strWortStamm.Length && iCounter == iPosCounterPrev - 1)
                        {
                            numbers = "_-";
                            iCounter = strWortStamm.LastIndexOfAny(numbers.ToCharArray(), iCounter);
                            if (iCounter > 0)
                                strWortStamm = strWortStamm.Substring(0, iCounter);
                        }
                        else
                        {
                            strWortStamm = strWortStamm.Substring(0, iPosCounterPrev);
                            strWortStamm = strWortStamm.TrimEnd(new char[] { '_', '-' });
                        }

                        // Repeats the derivation while some STL in the folder is at least as long
                        // as the prefix but does not start with it, as long as the prefix still
                        // holds a _ or - at an index above 1.
                        foreach (object elem in alSTL)
                        {
                            string strWortStammTest = Path.GetFileNameWithoutExtension((string)elem);
                            if (strWortStammTest.Length < strWortStamm.Length || strWortStammTest.Substring(0, strWortStamm.Length) == strWortStamm)
                                continue;

                            numbers = "_-";
                            iCounter = strWortStamm.LastIndexOfAny(numbers.ToCharArray());
                            if (iCounter <= 1)
                                continue;

                            bNoValidSTLName = true;

                            break;
                        }
                    } while (bNoValidSTLName);
                }

                strSTLFileName = Path.GetFileNameWithoutExtension(strSTLFileName);

                // Without an order directory or an existing order folder, only the prefix and the
                // counters are set.
                if (strOrderDirectory == null || strOrderDirectory == "" || strOrderNameParent == "")
                    return;

                // Exactly one order XML named after the folder must exist anywhere below the order
                // folder; zero or several end the method here.
                string[] XMLFiles = Directory.GetFiles(strOrderDirectory + strOrderNameParent, strOrderNameParent + "*.XML", SearchOption.AllDirectories);
                if (XMLFiles.Length != 1)
                    return;
                strXMLFile = XMLFiles[0];

                string tmpIntOrderID = "";

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(strXMLFile);

                // Each property of an order object is a child node: its name attribute selects the
                // field and its value attribute holds the text. A child without a name attribute
                // makes the access throw, which ends the method through the catch.
                foreach (XmlNode node1 in doc.DocumentElement.SelectNodes("Object[@name='MainObject']/Object[@name='OrderList']/List[@name='Items']/Object[@type='TDM_Item_Order']"))
                {
                    foreach (XmlNode node in node1)
                    {
                        switch (node.Attributes["name"].Value)
                        {
                            case "Patient_LastName":
                                strPatientLastName = node.Attributes["value"].Value;
                                break;
                            case "OrderComments":
                                strOrderComments = node.Attributes["value"].Value;
                                break;
                            case "IntOrderID":
                                tmpIntOrderID = node.Attributes["value"].Value;
                                break;
                        }
                    }
                }
                // The internal order ID is used as the patient name when the XML gives none.
                if (strPatientLastName == null || strPatientLastName == "")
                    strPatientLastName = tmpIntOrderID;

                foreach (XmlNode node1 in doc.DocumentElement.SelectNodes("Object[@name='MainObject']/Object[@name='ModelElementList']/List[@name='Items']/Object[@type='TDM_Item_ModelElement']"))
                {
                    // Missing properties stay empty strings, so an element without ModelFilename
                    // is skipped below, and its teeth then find no model.
                    string ModelElementID = "", MaterialID = "", DCMFilename = "", CacheColor = "";
                    foreach (XmlNode node in node1)
                    {
                        switch (node.Attributes["name"].Value)
                        {
                            case "ModelElementID":
                                ModelElementID = node.Attributes["value"].Value;
                                break;
                            case "MaterialID":
                                MaterialID = node.Attributes["value"].Value;
                                break;
                            case "ModelFilename":
                                DCMFilename = node.Attributes["value"].Value;
                                DCMFilename = Path.GetFileNameWithoutExtension(DCMFilename);
                                break;
                            case "CacheColor":
                                CacheColor = node.Attributes["value"].Value;
                                break;
                        }
                    }
                    // Shortens the material ID to the known material name it ends with. Later list
                    // entries are tested against the already shortened value, so a later match
                    // must also be a suffix of it. The two fixed cases below map names ending in
                    // Wirobond C or Bio PontoStar to the spellings with trailing plus signs.
                    foreach (string MaterialName in Defines.GetMaterialList(false))
                        if (MaterialID.EndsWith(MaterialName))
                            MaterialID = MaterialName;
                    if (MaterialID.EndsWith("Wirobond C")) MaterialID = "Wirobond C+";
                    if (MaterialID.EndsWith("Bio PontoStar")) MaterialID = "Bio PontoStar++";
                    if (DCMFilename != "")
                    {
                        // Appended after any models already in the list; the fourth argument is
                        // the model file name without extension.
                        ModelElement actModelElement = new ModelElement(ModelElementID, MaterialID, CacheColor, DCMFilename);
                        ModelElements.Add(actModelElement);
                    }
                }

                foreach (XmlNode node1 in doc.DocumentElement.SelectNodes("Object[@name='MainObject']/Object[@name='ToothElementList']/List[@name='Items']/Object[@type='TDM_Item_ToothElement']"))
                {
                    string ToothElementTypeID = "", ToothNumber = "", AbutmentKitID = "", ModelElementID = "";
                    foreach (XmlNode node in node1)
                    {
                        switch (node.Attributes["name"].Value)
                        {
                            case "ModelElementID":
                                ModelElementID = node.Attributes["value"].Value;
                                break;
                            case "ToothElementTypeID":
                            case "toothElementTypeID":
                                ToothElementTypeID = node.Attributes["value"].Value;
                                break;
                            case "ToothNumber":
                                ToothNumber = node.Attributes["value"].Value;
                                break;
                            case "AbutmentKitID":
                                AbutmentKitID = node.Attributes["value"].Value;
                                break;
                        }
                    }
                    // A tooth is attached to every model whose ID matches and is dropped when none
                    // does. Both spellings of the type ID property are accepted above.
                    ToothElement actToothElement = new ToothElement(ToothElementTypeID, ToothNumber, AbutmentKitID, ModelElementID);
                    foreach (ModelElement actModelElement in ModelElements)
                        if (actModelElement.GetModelID() == ModelElementID)
                            actModelElement.AddToothElement(actToothElement);
                }

                // With several models, facet counts are taken from the DCM files so STL groups can
                // later be matched by size. The number of DCM files must equal the number of
                // models, or the method ends.
                if (ModelElements.Count > 1)
                {
                    XMLFiles = Directory.GetFiles(strOrderDirectory + strOrderNameParent, strOrderNameParent + "*.DCM", SearchOption.AllDirectories);
                    if (XMLFiles.Length != ModelElements.Count)
                        return;
                    // Files and models are paired by position, in the order Directory.GetFiles
                    // returns the files. ModifyNumFacets, however, matches on the DCM file name
                    // first, so the count lands on the model whose stored DCM name equals it.
                    int nPos = 0;
                    foreach (string atr in XMLFiles)
                    {
                        ModelElement actModelElement = (ModelElement)ModelElements[nPos++];

                        XmlDocument actdoc = new XmlDocument();
                        actdoc.XmlResolver = null;
                        actdoc.Load(atr);
                        // Facets nodes are read among the grandchildren of each Binary_data node.
                        // A facet_count that is not a number makes Convert.ToInt32 throw, which
                        // ends the method through the catch.
                        foreach (XmlNode node1 in actdoc.DocumentElement.SelectNodes("Packed_geometry/Binary_data"))
                        {
                            foreach (XmlNode node2 in node1)
                            {
                                foreach (XmlNode node in node2)
                                {
                                    if (node.Name == "Facets")
                                    {
                                        if (node.Attributes.Count > 0)
                                        {
                                            string numFacets = node.Attributes["facet_count"].Value;
                                            if (numFacets != null && numFacets.Length > 0)
                                                ModifyNumFacets(actModelElement.GetModelID(), Convert.ToInt32(numFacets), atr);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception Ex)
            {
                // A failure is only logged; the prefix, counters, patient data and models read
                // before it remain set.
                Program.ExceptionLogging(Ex);
            }

        }

        /// <summary>
        /// Fallback used throughout SortSTLFiles: replaces every model with one dummy whose master
        /// STL is the given file and returns the dummy's ID. It also records that file as the
        /// current input, which later dummy fallbacks reuse.
        /// </summary>
        public string OnlyOneDummyModel(string strSTLFile)
        {
            strSTLInputFile = strSTLFile;

            if (ModelElements.Count != 0)
                ModelElements.Clear();

            ModelElement dummyModelElement = new ModelElement("dummy", "", "", "");
            ModelElements.Add(dummyModelElement);
            ModifyMasterSTL(dummyModelElement.GetModelID(), strSTLInputFile);
            return dummyModelElement.GetModelID();
        }

        /// <summary>
        /// Returns the sub STL list of the first model with this ID, or an empty array when no
        /// model matches.
        /// </summary>
        public string[] GetModelSubSTLs(string strModelElementID)
        {
            foreach (ModelElement actModelElement in ModelElements)
            {
                if (actModelElement.GetModelID() == strModelElementID)
                    return actModelElement.NameSubSTL;
            }
            return new string[0];
        }

        /// <summary>
        /// Returns the master STL path of the first model with this ID, or an empty string when no
        /// model matches.
        /// </summary>
        public string GetModelMasterSTL(string strModelElementID)
        {
            foreach (ModelElement actModelElement in ModelElements)
            {
                if (actModelElement.GetModelID() == strModelElementID)
                    return actModelElement.NameMasterSTL;
            }
            return "";
        }

        /// <summary>
        /// Sets the master STL on every model with this ID, not only the first. SortSTLFiles
        /// creates several models with the same dummy ID, so those all change together.
        /// </summary>
        public void ModifyMasterSTL(string strModelElementID, string strNameMasterSTL)
        {
            for (int ModelPos = 0; ModelPos < ModelElements.Count; ModelPos++)
            {
                ModelElement actModelElement = (ModelElement)ModelElements[ModelPos];
                if (actModelElement.GetModelID() == strModelElementID)
                {
                    actModelElement.NameMasterSTL = strNameMasterSTL;
                    // Removing and reinserting at the same index stores the element back in its
                    // slot without changing the list order.
                    ModelElements.RemoveRange(ModelPos, 1);
                    ModelElements.Insert(ModelPos, actModelElement);
                }
            }
        }

        /// <summary>
        /// Stores a facet count on the models matched by DCM file name, with spaces compared as
        /// underscores. The ID argument is used only when the DCM name comes out empty. A matching
        /// model also gets the underscored name stored. Example: Model A.dcm becomes Model_A and
        /// matches a model whose DCM name is Model A.
        /// </summary>
        public void ModifyNumFacets(string strModelElementID, int iNum, string strDCMFile)
        {
            strDCMFile = Path.GetFileNameWithoutExtension(strDCMFile.Replace(" ", "_"));
            for (int ModelPos = 0; ModelPos < ModelElements.Count; ModelPos++)
            {
                ModelElement actModelElement = (ModelElement)ModelElements[ModelPos];
                if (strDCMFile != "")
                {
                    if (actModelElement.DCMFile == strDCMFile || actModelElement.DCMFile.Replace(" ", "_") == strDCMFile)
                    {
                        actModelElement.NumFacets = iNum;
                        actModelElement.DCMFile = strDCMFile;
                        ModelElements.RemoveRange(ModelPos, 1);
                        ModelElements.Insert(ModelPos, actModelElement);
                    }
                }
                else
                if (actModelElement.GetModelID() == strModelElementID)
                {
                    actModelElement.NumFacets = iNum;
                    actModelElement.DCMFile = strDCMFile;
                    ModelElements.RemoveRange(ModelPos, 1);
                    ModelElements.Insert(ModelPos, actModelElement);
                }
            }
        }

        /// <summary>
        /// Groups the STL files next to the input by the Prev, Next and Last counters, applies
        /// merge rules and assigns each group to one model. Each grouping runs on its own model
        /// list. The list of a grouping that assigned something becomes ModelElements, preferring
        /// Next, then Last, then Prev.
        /// </summary>
        public void SortSTLFiles(string STLInputFile)
        {
            // Missing files and inputs without an .stl extension, in any case, leave everything
            // unchanged.
            if (!File.Exists(STLInputFile) || Path.GetExtension(STLInputFile).ToUpper() != ".STL")
                return;

            strSTLInputFile = STLInputFile;
            try
            {
                string STLPath = Path.GetDirectoryName(strSTLInputFile);

                // Searches with the prefix first and falls back to every .stl in the folder when
                // the prefix matches nothing.
                string[] files = Directory.GetFiles(STLPath, strWortStamm + "*.stl");
                if (files.Length == 0)
                    files = Directory.GetFiles(STLPath, "*.stl");
                // A single STL needs no grouping. It becomes the master of the only model, and a
                // dummy model is created first when the model count is not exactly one.
                if (files.Length == 1)
                {
                    if (ModelElements.Count != 1)
                        OnlyOneDummyModel(strSTLInputFile);
                    ModelElement actModelElement = (ModelElement)ModelElements[0];
                    ModifyMasterSTL(actModelElement.GetModelID(), strSTLInputFile);
                    return;
                }

                // Rules are appended to alTORDATRAMerger; this method does not clear that list
                // first.
                ReadTORDATRAMerger();

                ArrayList alSTL = new ArrayList();
                // Earlier merge outputs are excluded by testing the full upper-cased path.
                for (int i = 0; i < files.Length; i++)
                    if (!files[i].ToUpper().Contains("TORDATRAMERGE"))
                        alSTL.Add(Path.GetFileNameWithoutExtension(files[i]));

                // A name with a tooth number is a b or c in either case, then two digits, then a
                // dot at index 3, for example c36.crown.
                bool bToothNumberInName = false;
                ArrayList UpPerm = new ArrayList();
                foreach (string strTest in alSTL)
                {
                    string numbers = "bBcC";
                    if (strTest.IndexOfAny(numbers.ToCharArray()) == 0)
                    {
                        numbers = "0123456789";
                        if (strTest.IndexOfAny(numbers.ToCharArray()) == 1
                            && strTest.Substring(2).IndexOfAny(numbers.ToCharArray()) == 0
                            && strTest.IndexOf('.') == 3)
                        {
                            bToothNumberInName = true;
                            UpPerm.Add(strTest);
                        }
                    }
                }
                // When such names exist, all other STLs are dropped, and each tooth-number file
                // gets its own dummy model appended to ModelElements. The prefix and counter
                // starts are zeroed, so none of the groupings below run. The final choice then
                // takes a counter list only if one still holds elements from an earlier call.
                if (bToothNumberInName)
                {
                    for (int i = 0; i < alSTL.Count; i++)
                    {
                        if (!UpPerm.Contains(alSTL[i]))
                            alSTL.RemoveAt(i--);
                        else
                        {
                            ModelElement actModelElement = new ModelElement("dummy", "", "", "");
                            actModelElement.NameMasterSTL = Path.GetDirectoryName(strSTLInputFile) + "\\" + ((string)alSTL[i]) + ".stl";
                            ModelElements.Add(actModelElement);
                        }
                    }
                    strWortStamm = "";
                    iPosCounterLast = 0;
                    iPosCounterNext = 0;
                    iPosCounterPrev = 0;
                }

                // With a Last counter, a copy of the names is sorted by the counter's numeric
                // value. When a later name has a smaller value, it moves to position i and the
                // names between shift back one place, so position i ends each outer step holding
                // the smallest value. Example: values 3, 7, 1 become 1, 3, 7. Names too short are
                // skipped in the comparisons, and unparsable counters count as 0. The copy serves
                // only as the fallback order of the Last grouping.
                ArrayList alSTLLast = new ArrayList(alSTL);
                if (iPosCounterLast != 0)
                {
                    for (int i = 0; i < alSTLLast.Count - 1; i++)
                    {
                        if (alSTLLast[i].ToString().Length < iPosCounterLast + iLenCounterLast)
                            continue;
                        for (int j = i + 1; j < alSTLLast.Count; j++)
                        {
                            if (alSTLLast[j].ToString().Length < iPosCounterLast + iLenCounterLast)
                                continue;

                            int a, b;
                            int.TryParse(alSTLLast[i].ToString().Substring(iPosCounterLast, iLenCounterLast), out a);
                            int.TryParse(alSTLLast[j].ToString().Substring(iPosCounterLast, iLenCounterLast), out b);
                            if (a > b)
                            {
                                alSTLLast.Insert(i, alSTLLast[j]);
                                alSTLLast.RemoveAt(j + 1);
                                alSTLLast.Insert(j, alSTLLast[i + 1]);
                                alSTLLast.RemoveAt(i + 1);
                            }
                        }
                    }
                }
                else
                    alSTL.Sort();

                ArrayList alSTLArray = new ArrayList();

                // alChoose counts the groups built so far, and iSTLPos records the group holding
                // the input STL so that group can be moved to the front.
                int alChoose = -1;
                int iSTLPos = 0;
                // Prev grouping: names long enough for the counter are ordered by the counter
                // text, compared as strings, so 10 sorts before 9. Shorter names are left out of
                // every group.
                if (iPosCounterPrev > 0)
                {
                    ArrayList alSTLPrev = new ArrayList();
                    try
                    {
                        ArrayList alSTLPrevTest = new ArrayList();
                        foreach (string test in alSTL)
                            if (test.Length >= iPosCounterPrev + iLenCounterPrev)
                                alSTLPrevTest.Add(test);

                        // Nach Nummer im Schriftzug sortieren
                        foreach (string test in alSTLPrevTest.Cast<string>().OrderBy(word => CounterPrevPart(word)))
                            alSTLPrev.Add(test);
                    }
                    catch (Exception Ex)
                    {
                        // If sorting throws, the full name list is used in its current order.
                        alSTLPrev = new ArrayList(alSTL);
                        Program.ExceptionLogging(Ex);
                    }

                    if (alSTLPrev.Count > 0)
                    {
                        // Consecutive names whose counter text matches, ignoring case, form one
                        // group; the first name that differs starts the next group. Example:
                        // counters 01, 01, 02 give a group of two names and a group of one.
                        do
                        {
                            ArrayList alSTLPreSort = new ArrayList();
                            alChoose++;
                            alSTLPreSort.Add(alSTLPrev[0]);
                            string word = (string)alSTLPrev[0];
                            alSTLPrev.RemoveAt(0);

                            do
                            {
                                // The input STL is recognised by its name without extension; each
                                // name is checked before the next one is added.
                                if (word == Path.GetFileNameWithoutExtension(STLInputFile))
                                    iSTLPos = alChoose;
                                if (alSTLPrev.Count > 0 &&
                                    iLenCounterPrev > 0 &&
                                    iPosCounterPrev + iLenCounterPrev <= word.Length &&
                                    iPosCounterPrev + iLenCounterPrev <= ((string)alSTLPrev[0]).Length &&
                                    Path.GetFileName((string)alSTLPrev[0]).ToUpper().Substring(iPosCounterPrev, iLenCounterPrev) == Path.GetFileName(word).ToUpper().Substring(iPosCounterPrev, iLenCounterPrev))
                                {
                                    alSTLPreSort.Add(alSTLPrev[0]);
                                    word = (string)alSTLPrev[0];
                                    alSTLPrev.RemoveAt(0);
                                }
                                else
                                    break;
                            } while (alSTLPrev.Count > 0);

                            alSTLArray.Add(alSTLPreSort);
                        } while (alSTLPrev.Count > 0);
                    }
                    // Moves the input STL's group to index 0, so it is assigned first in the pass
                    // below.
                    if (iSTLPos != 0)
                    {
                        ArrayList tmpalSTLArray = (ArrayList)alSTLArray[iSTLPos];
                        alSTLArray.RemoveAt(iSTLPos);
                        alSTLArray.Insert(0, tmpalSTLArray);
                        iSTLPos = 0;
                    }
                    // The Prev list starts as a copy of the current models. When its size differs
                    // from the group count, it is trimmed or padded with dummy_N models. Every
                    // kept model loses its teeth, facet count, DCM name and material, so the size
                    // and DCM tests no longer restrict where a group can go. Example: two models
                    // and three groups keep both, stripped, and add dummy_2.
                    RebuildList(ModelElements, ModelElementsPrev);
                    if (alSTLArray.Count != ModelElementsPrev.Count)
                    {
                        if (ModelElementsPrev.Count > alSTLArray.Count)
                            ModelElementsPrev.RemoveRange(alSTLArray.Count, ModelElementsPrev.Count - alSTLArray.Count);
                        for (int i = 0; i < ModelElementsPrev.Count; i++)
                        {
                            ModelElement actModelElement = (ModelElement)ModelElementsPrev[i];
                            actModelElement.ToothElements.RemoveRange(0, actModelElement.ToothElements.Count);
                            actModelElement.NumFacets = 0;
                            actModelElement.DCMFile = "";
                            actModelElement.MaterialID = "";
                            ModelElementsPrev.RemoveAt(i);
                            ModelElementsPrev.Insert(i, actModelElement);
                        }
                        for (int i = ModelElementsPrev.Count; i < alSTLArray.Count; i++)
                        {
                            ModelElement dummyModelElement = new ModelElement("dummy_" + Convert.ToString(i), "", "", "");
                            ModelElementsPrev.Add(dummyModelElement);
                        }
                    }
                }

                // Next grouping: the same steps as the Prev grouping, using the Next counter.
                ArrayList alSTLNext = new ArrayList();
                alChoose = -1;
                iSTLPos = 0;
                if (iPosCounterNext > 0)
                {
                    ArrayList alSTLPrev = new ArrayList();
                    try
                    {
                        ArrayList alSTLPrevTest = new ArrayList();
                        foreach (string test in alSTL)
                            if (test.Length >= iPosCounterNext + iLenCounterNext)
                                alSTLPrevTest.Add(test);

                        // Nach Nummer im Schriftzug sortieren
                        foreach (string test in alSTLPrevTest.Cast<string>().OrderBy(word => CounterNextPart(word)))
                            alSTLPrev.Add(test);
                    }
                    catch (Exception Ex)
                    {
                        alSTLPrev = new ArrayList(alSTL);
                        Program.ExceptionLogging(Ex);
                    }

                    if (alSTLPrev.Count > 0)
                    {
                        do
                        {
                            ArrayList alSTLPreSort = new ArrayList();
                            alChoose++;
                            alSTLPreSort.Add(alSTLPrev[0]);
                            string word = (string)alSTLPrev[0];
                            alSTLPrev.RemoveAt(0);

                            do
                            {
                                if (word == Path.GetFileNameWithoutExtension(STLInputFile))
                                    iSTLPos = alChoose;
                                // MoreForNext widens the compared text by one character when the
                                // next name has a digit right after the counter, so a longer
                                // number does not join a shorter one. The widening depends only on
                                // the next candidate. Example: counter at 13 with length 1. When
                                // Order12_Model3_a is followed by Order12_Model31, 3_ is compared
                                // with 31, and the two end up in separate groups.
                                int MoreForNext = 0;
                                if (alSTLPrev.Count > 0)
                                    if (((string)alSTLPrev[0]).Length > iPosCounterNext + iLenCounterNext)
                                    {
                                        string numbers = "0123456789";
                                        if (((string)alSTLPrev[0]).Substring(iPosCounterNext + iLenCounterNext).IndexOfAny(numbers.ToCharArray()) == 0)
                                            MoreForNext = 1;
                                    }
                                if (alSTLPrev.Count > 0 &&
                                    iLenCounterNext > 0 &&
                                    iPosCounterNext + iLenCounterNext + MoreForNext <= word.Length &&
                                    iPosCounterNext + iLenCounterNext + MoreForNext <= ((string)alSTLPrev[0]).Length &&
                                    Path.GetFileName((string)alSTLPrev[0]).ToUpper().Substring(iPosCounterNext, iLenCounterNext + MoreForNext) == Path.GetFileName(word).ToUpper().Substring(iPosCounterNext, iLenCounterNext + MoreForNext))
                                {
                                    alSTLPreSort.Add(alSTLPrev[0]);
                                    word = (string)alSTLPrev[0];
                                    alSTLPrev.RemoveAt(0);
                                }
                                else
                                    break;
                            } while (alSTLPrev.Count > 0);

                            alSTLNext.Add(alSTLPreSort);
                        } while (alSTLPrev.Count > 0);
                    }
                    if (iSTLPos != 0)
                    {
                        ArrayList tmpalSTLArray = (ArrayList)alSTLNext[iSTLPos];
                        alSTLNext.RemoveAt(iSTLPos);
                        alSTLNext.Insert(0, tmpalSTLArray);
                        iSTLPos = 0;
                    }
                    // Prepared like the Prev list: copied from ModelElements, then trimmed,
                    // stripped or padded to the group count.
                    RebuildList(ModelElements, ModelElementsNext);
                    if (alSTLNext.Count != ModelElementsNext.Count)
                    {
                        if (ModelElementsNext.Count > alSTLNext.Count)
                            ModelElementsNext.RemoveRange(alSTLNext.Count, ModelElementsNext.Count - alSTLNext.Count);
                        for (int i = 0; i < ModelElementsNext.Count; i++)
                        {
                            ModelElement actModelElement = (ModelElement)ModelElementsNext[i];
                            actModelElement.ToothElements.RemoveRange(0, actModelElement.ToothElements.Count);
                            actModelElement.NumFacets = 0;
                            actModelElement.DCMFile = "";
                            actModelElement.MaterialID = "";
                            ModelElementsNext.RemoveAt(i);
                            ModelElementsNext.Insert(i, actModelElement);
                        }
                        for (int i = ModelElementsNext.Count; i < alSTLNext.Count; i++)
                        {
                            ModelElement dummyModelElement = new ModelElement("dummy_" + Convert.ToString(i), "", "", "");
                            ModelElementsNext.Add(dummyModelElement);
                        }
                    }
                }

                ArrayList alSTLLastArray = new ArrayList();
                alChoose = -1;
                iSTLPos = 0;
                // Last grouping: the same steps with the Last counter. If sorting throws, the
                // numerically pre-sorted copy is used instead.
                if (iPosCounterLast > 0)
                {
                    ArrayList alSTLLastSort = new ArrayList();
                    try
                    {
                        ArrayList alSTLLastTest = new ArrayList();
                        foreach (string test in alSTL)
                            if (test.Length >= iPosCounterLast + iLenCounterLast)
                                alSTLLastTest.Add(test);

                        // Nach Nummer im Schriftzug sortieren
                        foreach (string test in alSTLLastTest.Cast<string>().OrderBy(word => CounterLastPart(word)))
                            alSTLLastSort.Add(test);
                    }
                    catch (Exception Ex)
                    {
                        alSTLLastSort = new ArrayList(alSTLLast);
                        Program.ExceptionLogging(Ex);
                    }

                    if (alSTLLastSort.Count > 0)
                    {
                        do
                        {
                            ArrayList alSTLPreSort = new ArrayList();
                            alChoose++;
                            alSTLPreSort.Add(alSTLLastSort[0]);
                            string word = (string)alSTLLastSort[0];
                            alSTLLastSort.RemoveAt(0);

                            do
                            {
                                if (word == Path.GetFileNameWithoutExtension(STLInputFile))
                                    iSTLPos = alChoose;
                                int MoreForNext = 0;
                                if (alSTLLastSort.Count > 0)
                                    if (((string)alSTLLastSort[0]).Length > iPosCounterLast + iLenCounterLast)
                                    {
                                        string numbers = "0123456789";
                                        if (((string)alSTLLastSort[0]).Substring(iPosCounterLast + iLenCounterLast).IndexOfAny(numbers.ToCharArray()) == 0)
                                            MoreForNext = 1;
                                    }
                                if (alSTLLastSort.Count > 0 &&
                                    iLenCounterLast > 0 &&
                                    iPosCounterLast + iLenCounterLast + MoreForNext <= word.Length &&
                                    iPosCounterLast + iLenCounterLast + MoreForNext <= ((string)alSTLLastSort[0]).Length &&
                                    Path.GetFileName((string)alSTLLastSort[0]).ToUpper().Substring(iPosCounterLast, iLenCounterLast + MoreForNext) == Path.GetFileName(word).ToUpper().Substring(iPosCounterLast, iLenCounterLast + MoreForNext))
                                {
                                    alSTLPreSort.Add(alSTLLastSort[0]);
                                    word = (string)alSTLLastSort[0];
                                    alSTLLastSort.RemoveAt(0);
                                }
                                else
                                    break;
                            } while (alSTLLastSort.Count > 0);

                            alSTLLastArray.Add(alSTLPreSort);
                        }
                        while (alSTLLastSort.Count > 0);
                    }
                    if (iSTLPos != 0)
                    {
                        ArrayList tmpalSTLArray = (ArrayList)alSTLLastArray[iSTLPos];
                        alSTLLastArray.RemoveAt(iSTLPos);
                        alSTLLastArray.Insert(0, tmpalSTLArray);
                        iSTLPos = 0;
                    }
                    RebuildList(ModelElements, ModelElementsLast);
                    if (alSTLLastArray.Count != ModelElementsLast.Count)
                    {
                        if (ModelElementsLast.Count > alSTLLastArray.Count)
                            ModelElementsLast.RemoveRange(alSTLLastArray.Count, ModelElementsLast.Count - alSTLLastArray.Count);
                        for (int i = 0; i < ModelElementsLast.Count; i++)
                        {
                            ModelElement actModelElement = (ModelElement)ModelElementsLast[i];
                            actModelElement.ToothElements.RemoveRange(0, actModelElement.ToothElements.Count);
                            actModelElement.NumFacets = 0;
                            actModelElement.DCMFile = "";
                            actModelElement.MaterialID = "";
                            ModelElementsLast.RemoveAt(i);
                            ModelElementsLast.Insert(i, actModelElement);
                        }
                        for (int i = ModelElementsLast.Count; i < alSTLLastArray.Count; i++)
                        {
                            ModelElement dummyModelElement = new ModelElement("dummy_" + Convert.ToString(i), "", "", "");
                            ModelElementsLast.Add(dummyModelElement);
                        }
                    }
                }

                // Each flag records that a grouping assigned at least one group, and they decide
                // which counter list becomes ModelElements at the end.
                bool bPosCounterPrev = false;
                bool bPosCounterNext = false;
                bool bPosCounterLast = false;
                // One pass per counter: 0 is Prev, 1 is Next and 2 is Last, and a pass is skipped
                // when its counter start is zero. A pass fills ModelElements with copies of its
                // counter list and assigns the groups. It then writes the result back to that list
                // and rebuilds ModelElements from the models saved before the pass.
                for (int iForCounterPos = 0; iForCounterPos < 3; iForCounterPos++)
                {
                    int strIndex = 0;
                    int iPositionInputFile = 0;

                    // Here iMoreForNext holds the counter length, so strIndex + iMoreForNext is
                    // the index just after the counter.
                    int iMoreForNext = 0;

                    ArrayList alSTLArraySelect = new ArrayList();
                    // Holds the same model references ModelElements had before the pass, for
                    // restoring it afterwards.
                    ArrayList ListElementTest = new ArrayList(ModelElements);
                    int iModelSelect = -1;
                    // Facet estimates per group. Each pass sizes the array to its counter list,
                    // whose length equals the group count after the padding above.
                    int[] iCountSTLFacets = new int[100];

                    switch (iForCounterPos)
                    {
                        case 0:
                            if (iPosCounterPrev == 0)
                                continue;
                            alSTLArraySelect.AddRange(alSTLArray);
                            strIndex = iPosCounterPrev;
                            iMoreForNext = iLenCounterPrev;
                            // iSTLPos is zero here, because each grouping reset it after moving
                            // the input group to the front, so the input STL's group is group 0.
                            iPositionInputFile = iSTLPos;
                            iCountSTLFacets = new int[ModelElementsPrev.Count];
                            RebuildList(ModelElementsPrev, ModelElements);
                            break;
                        case 1:
                            if (iPosCounterNext == 0)
                                continue;
                            alSTLArraySelect.AddRange(alSTLNext);
                            strIndex = iPosCounterNext;
                            iMoreForNext = iLenCounterNext;
                            iPositionInputFile = iSTLPos;
                            iCountSTLFacets = new int[ModelElementsNext.Count];
                            RebuildList(ModelElementsNext, ModelElements);
                            break;
                        case 2:
                            if (iPosCounterLast == 0)
                                continue;
                            alSTLArraySelect.AddRange(alSTLLastArray);
                            strIndex = iPosCounterLast;
                            iMoreForNext = iLenCounterLast;
                            iPositionInputFile = iSTLPos;
                            iCountSTLFacets = new int[ModelElementsLast.Count];
                            RebuildList(ModelElementsLast, ModelElements);
                            break;
                    }

                    foreach (ArrayList alST1 in alSTLArraySelect)
                    {
                        iModelSelect++;
                        bool bFound = false;
                        if (alST1.Count == 0)
                        {
                            OnlyOneDummyModel(strSTLInputFile);
                            return;
                        }
                        // A single-file group is assigned directly. Its facet count is estimated
                        // from the binary STL layout of 84 header bytes and 50 bytes per triangle.
                        // Example: a 5084-byte file gives 100 facets.
                        if (alST1.Count == 1)
                        {
                            string strSTLFilename = STLPath + "\\" + ((string)alST1[0]) + ".STL";
                            FileInfo FI1 = new FileInfo(strSTLFilename);
                            long FileSize = FI1.Length;
                            iCountSTLFacets[iModelSelect] += (int)(FileSize - 84) / 50;
                            switch (iForCounterPos)
                            {
                                case 0:
                                    bPosCounterPrev = true;
                                    break;
                                case 1:
                                    bPosCounterNext = true;
                                    break;
                                case 2:
                                    bPosCounterLast = true;
                                    break;
                            }
                            // A failed assignment has already replaced all models with one dummy,
                            // so the remaining groups of this pass are skipped.
                            if (!STLListeEinemModellZuweisen(null, strSTLFilename, iModelSelect, ref iPositionInputFile, iCountSTLFacets[iModelSelect]))
                                break;
                            continue;
                        }
                        // Testen der speziellen TORDATRA Merge Files
                        foreach (TORDATRAMerger actTORDATRAMerger in alTORDATRAMerger)
                        {
                            // A rule applies only in the pass named by its PosCounter, and only
                            // when the group has at least as many names as the rule has exist
                            // patterns. Every exist pattern must then match some name in the
                            // group.
                            if (actTORDATRAMerger.alExist.Count <= alST1.Count && actTORDATRAMerger.iPosCounter == iForCounterPos)
                            {
                                foreach (string exist in actTORDATRAMerger.alExist)
                                {
                                    bFound = false;
                                    string str = Path.GetFileName(strSTLInputFile).ToUpper();
                                    foreach (string word in alST1)
                                    {
                                        // Pattern forms: *text matches a name ending in text, and
                                        // *text* a name containing text. Plain text matches the
                                        // part after the counter, ignoring case, or, for a name
                                        // ending at the counter, the part before the counter when
                                        // it ends in text. Example: with the counter ending at 14,
                                        // Order12_Model3_upper has the part _upper, which the
                                        // pattern _UPPER matches.
                                        if ((exist.Length > 1 && exist.StartsWith("*") && (word.EndsWith(exist.Substring(1, exist.Length - 1))))
                                            || (exist.Length > 2 && exist.StartsWith("*") && exist.EndsWith("*") && word.Contains(exist.Substring(1, exist.Length - 2)))
                                            || (word.ToUpper().Substring(strIndex + iMoreForNext) == exist.ToUpper())
                                            || (word.Length == strIndex + iMoreForNext && word.ToUpper().Substring(0, strIndex).EndsWith(exist.ToUpper())))
                                        {
                                            bFound = true;
                                            break;
                                        }
                                    }
                                    if (!bFound)
                                        break;
                                }
                                // A rule with neither exist nor valid patterns lists only names to
                                // leave out. Every other name in the group is merged into one file
                                // named after the first of them, with a leading underscore.
                                // Example: patterns *_upper and *_lower with X3_base, X3_upper and
                                // X3_lower merge X3_base alone into _X3_base_TORDATRAMerge.STL.
                                if (actTORDATRAMerger.alExist.Count == 0 && actTORDATRAMerger.alValid.Count == 0)
                                {
                                    // Alle Elemente in der Liste sind INVALID
                                    int iCountSTLInvalid = 0;
                                    int iCountInvalidTrue = 0;
                                    // The arrays are sized to the group, so unfilled slots stay
                                    // null. STLListeEinemModellZuweisen treats the list as a
                                    // single file only when the array length is one.
                                    string[] strMergeSTL = new string[alST1.Count];
                                    string strMergeDestSTL = "";
                                    string strSrcTestSTL = "";
                                    foreach (string word in alST1)
                                    {
                                        bool bWordFound = false;
                                        foreach (string invalid in actTORDATRAMerger.alInvalid)
                                        {
                                            if ((invalid.Length > 1 && invalid.StartsWith("*") && (word.EndsWith(invalid.Substring(1, invalid.Length - 1))))
                                                || (word.ToUpper().Substring(strIndex + iMoreForNext) == invalid.ToUpper())
                                                || (word.Length == strIndex + iMoreForNext && word.ToUpper().Substring(0, strIndex).EndsWith(invalid.ToUpper())))
                                            {
                                                iCountInvalidTrue++;
                                                bWordFound = true;
                                                break;
                                            }
                                        }
                                        if (!bWordFound)
                                        {
                                            strSrcTestSTL = STLPath + "\\" + word + ".STL";
                                            if (strMergeDestSTL == "")
                                                strMergeDestSTL = STLPath + "\\_" + word + "_TORDATRAMerge.STL";
                                            if (File.Exists(strSrcTestSTL))
                                            {
                                                strMergeSTL[iCountSTLInvalid++] = strSrcTestSTL;

                                                FileInfo FI1 = new FileInfo(strSrcTestSTL);
                                                long FileSize = FI1.Length;
                                                iCountSTLFacets[iModelSelect] += (int)(FileSize - 84) / 50;
                                            }
                                            else
                                            {
                                                bFound = false;
                                                break;
                                            }
                                        }
                                    }
                                    // The rule applies only when the number of excluded names
                                    // equals the number of invalid patterns. Any other count ends
                                    // the rule search, and bFound as it stands then decides
                                    // whether the whole group is merged normally.
                                    if (actTORDATRAMerger.alInvalid.Count != iCountInvalidTrue)
                                        break;
                                    switch (iForCounterPos)
                                    {
                                        case 0:
                                            bPosCounterPrev = true;
                                            break;
                                        case 1:
                                            bPosCounterNext = true;
                                            break;
                                        case 2:
                                            bPosCounterLast = true;
                                            break;
                                    }
                                    bFound = true;
                                    // Both outcomes leave the rule loop; a failed assignment has
                                    // already fallen back to a single dummy model.
                                    if (!STLListeEinemModellZuweisen(strMergeSTL, strMergeDestSTL, iModelSelect, ref iPositionInputFile, iCountSTLFacets[iModelSelect]))
                                        break;
                                    break;
                                }
                                // All exist patterns matched, so the names matching a valid
                                // pattern are merged. Names that match none keep an empty path and
                                // are left out, because File.Exists fails on it. The last matching
                                // name decides the target file.
                                if (bFound)
                                {
                                    // Valls im STL Name vorhanden sind alle gültigen STLs zusammenmergen
                                    int iCountSTL = 0;
                                    string[] strMergeSTL = new string[alST1.Count];
                                    string strMergeDestSTL = "";
                                    foreach (string word in alST1)
                                    {
                                        string SrcTestSTL = "";
                                        foreach (string valid in actTORDATRAMerger.alValid)
                                        {
                                            if ((valid.Length > 1 && valid.StartsWith("*") && (word.EndsWith(valid.Substring(1, valid.Length - 1))))
                                                || (valid.Length > 1 && valid.StartsWith("*") && valid.EndsWith("*") && word.Contains(valid.Substring(1, valid.Length - 2)))
                                                || (word.ToUpper().Substring(strIndex + iMoreForNext) == valid.ToUpper())
                                                || (word.Length == strIndex + iMoreForNext && word.ToUpper().Substring(0, strIndex).EndsWith(valid.ToUpper())))
                                            {
                                                SrcTestSTL = STLPath + "\\" + word + ".STL";
                                                // An empty pattern matches only names that end right
                                                // at the counter, and the target is then named after
                                                // the full name.
                                                if (valid == "")
                                                {
                                                    strMergeDestSTL = STLPath + "\\" + word + "_TORDATRAMerge.STL";
                                                    break;
                                                }
                                                else
                                                {
                                                    int iMoreForNext1 = 0;
                                                    if (word.Length > strIndex + iMoreForNext)
                                                    {
                                                        string numbers = "0123456789";
                                                        if (word.Substring(strIndex + iMoreForNext).IndexOfAny(numbers.ToCharArray()) == 0)
                                                            iMoreForNext1 = 1;
                                                    }
                                                    // The target is the name up to the counter end, plus
                                                    // one more character when a digit follows. Example:
                                                    // Order12_Model3_upper with the counter ending at 14
                                                    // gives Order12_Model3_TORDATRAMerge.STL.
                                                    strMergeDestSTL = STLPath + "\\" + word.Substring(0, strIndex + iMoreForNext + iMoreForNext1) + "_TORDATRAMerge.STL";
                                                    break;
                                                }
                                            }
                                        }
                                        // Each merged file adds its binary-STL facet estimate, so
                                        // the group's total can be compared with a model's facet
                                        // count from the DCM data.
                                        if (File.Exists(SrcTestSTL))
                                        {
                                            strMergeSTL[iCountSTL++] = SrcTestSTL;

                                            FileInfo FI1 = new FileInfo(SrcTestSTL);
                                            long FileSize = FI1.Length;
                                            iCountSTLFacets[iModelSelect] += (int)(FileSize - 84) / 50;
                                        }
                                    }
                                    switch (iForCounterPos)
                                    {
                                        case 0:
                                            bPosCounterPrev = true;
                                            break;
                                        case 1:
                                            bPosCounterNext = true;
                                            break;
                                        case 2:
                                            bPosCounterLast = true;
                                            break;
                                    }
                                    if (!STLListeEinemModellZuweisen(strMergeSTL, strMergeDestSTL, iModelSelect, ref iPositionInputFile, iCountSTLFacets[iModelSelect]))
                                        break;
                                    break;
                                }
                            }
                        }
                        // No rule applied, so the whole group is handed over as sub STLs with an
                        // empty target name. Its facet count is zero unless a rule above already
                        // added estimates, and a zero count fits only a model whose own count is
                        // zero, or a list of a single model.
                        if (!bFound)
                        {
                            // Normale Zusammenführung der STL-Files
                            string[] strMergeSTL = new string[alST1.Count];
                            int iCountSTL = 0;
                            foreach (string word in alST1)
                            {
                                string strSrcTestSTL = STLPath + "\\" + word + ".STL";
                                strMergeSTL[iCountSTL++] = strSrcTestSTL;
                            }
                            if (!STLListeEinemModellZuweisen(strMergeSTL, "", iModelSelect, ref iPositionInputFile, iCountSTLFacets[iModelSelect]))
                                break;
                        }
                    }
                    // Dividing by ten recovers the position of the model that received the input
                    // STL's group, and a nonzero position moves that model to the front. Example:
                    // a stored 20 moves the model at index 2 to index 0.
                    iPositionInputFile = iPositionInputFile / 10;
                    if (iPositionInputFile != 0)
                    {
                        ModelElement tempModelElement = (ModelElement)ModelElements[iPositionInputFile];
                        ModelElements.RemoveAt(iPositionInputFile);
                        ModelElements.Insert(0, tempModelElement);
                    }
                    switch (iForCounterPos)
                    {
                        case 0:
                            RebuildList(ModelElements, ModelElementsPrev);
                            break;
                        case 1:
                            RebuildList(ModelElements, ModelElementsNext);
                            break;
                        case 2:
                            RebuildList(ModelElements, ModelElementsLast);
                            break;
                    }
                    // Rebuilds ModelElements from the models saved before the pass, so every pass
                    // starts from the same state.
                    RebuildList(ListElementTest, ModelElements);
                }
                // Preference order: a grouping that assigned something, Next before Last before
                // Prev. Failing that, the first non-empty counter list in the same order is used.
                // With none, ModelElements keeps its current content.
                if (bPosCounterNext)
                    RebuildList(ModelElementsNext, ModelElements);
                else if (bPosCounterLast)
                    RebuildList(ModelElementsLast, ModelElements);
                else if (bPosCounterPrev)
                    RebuildList(ModelElementsPrev, ModelElements);
                else if (ModelElementsNext.Count > 0)
                    RebuildList(ModelElementsNext, ModelElements);
                else if (ModelElementsLast.Count > 0)
                    RebuildList(ModelElementsLast, ModelElements);
                else if (ModelElementsPrev.Count > 0)
                    RebuildList(ModelElementsPrev, ModelElements);
            }
            catch (Exception Ex)
            {
                // Any exception replaces all models with a single dummy that owns the input STL.
                OnlyOneDummyModel(strSTLInputFile);
                Program.ExceptionLogging(Ex);
            }
        }

        /// <summary>
        /// Counter text used as a sort key. Callers filter out names shorter than the counter end
        /// first, since Substring throws on them.
        /// </summary>
        string CounterPrevPart(string word)
        {
            return (word.Substring(iPosCounterPrev, iLenCounterPrev));
        }

        string CounterNextPart(string word)
        {
            return (word.Substring(iPosCounterNext, iLenCounterNext));
        }
        string CounterLastPart(string word)
        {
            return (word.Substring(iPosCounterLast, iLenCounterLast));
        }

        /// <summary>
        /// Assigns one STL or a merged group to the first model whose facet count is unknown or
        /// equal to the estimate, or whose DCM name matches the target, and which has no master STL
        /// and no sub STLs yet. If none fits, all models lose teeth, facets and material and the first empty model
        /// is used. If that also fails, a single dummy model replaces everything and the method
        /// returns false.
        /// </summary>
        public bool STLListeEinemModellZuweisen(string[] STLs, string KompletteSTL, int iIndexSubSTLs, ref int iIndexInputFile, int iCountFacets)
        {
            // An array of exactly one file makes that file the master STL in place of the target
            // name.
            if (STLs != null && STLs.Length == 1)
                KompletteSTL = STLs[0];
            bool bZuweisungErfolgreich = false;
            for (int iInputFilePos = 0; iInputFilePos < ModelElements.Count; iInputFilePos++)
            {
                ModelElement actModelElement = (ModelElement)ModelElements[iInputFilePos];
                // With only one model, the size and DCM tests are skipped. iCountFacets is the
                // group's estimate from file sizes. A model that already has a master or sub STLs
                // is passed over, so each model takes at most one group.
                if (ModelElements.Count == 1 || actModelElement.NumFacets == 0 || actModelElement.NumFacets == iCountFacets ||
                    ((actModelElement.DCMFile != "" && actModelElement.DCMFile == Path.GetFileNameWithoutExtension(KompletteSTL))))
                {
                    if (actModelElement.NameMasterSTL == "" && actModelElement.NameSubSTL.Length == 0)
                    {
                        if (KompletteSTL != null)
                            ModifyMasterSTL(actModelElement.GetModelID(), KompletteSTL);
                        if (STLs != null)
                            actModelElement.NameSubSTL = STLs;
                        bZuweisungErfolgreich = true;
                        // The caller starts iIndexInputFile at the index of the input STL's group.
                        // When this call handles that group, it stores the chosen model position
                        // times ten, which the caller divides by ten after the pass.
                        if (iIndexInputFile == iIndexSubSTLs)
                            iIndexInputFile = iInputFilePos * 10;
                        break;
                    }
                }
            }
            if (!bZuweisungErfolgreich)
            {
                // The fallback clears teeth, facet count and material on every model but keeps
                // master STL, sub STLs and DCM name, so only a model still without STLs can take
                // the group.
                for (int iInputFilePos = 0; iInputFilePos < ModelElements.Count; iInputFilePos++)
                {
                    ModelElement actModelElement = (ModelElement)ModelElements[iInputFilePos];
                    actModelElement.ToothElements.RemoveRange(0, actModelElement.ToothElements.Count);
                    actModelElement.NumFacets = 0;
                    actModelElement.MaterialID = "";
                    ModelElements.RemoveAt(iInputFilePos);
                    ModelElements.Insert(iInputFilePos, actModelElement);
                }
                for (int iInputFilePos = 0; iInputFilePos < ModelElements.Count; iInputFilePos++)
                {
                    ModelElement actModelElement = (ModelElement)ModelElements[iInputFilePos];
                    if (actModelElement.NameMasterSTL == "" && actModelElement.NameSubSTL.Length == 0)
                    {
                        if (KompletteSTL != null)
                            ModifyMasterSTL(actModelElement.GetModelID(), KompletteSTL);
                        if (STLs != null)
                            actModelElement.NameSubSTL = STLs;
                        bZuweisungErfolgreich = true;
                        if (iIndexInputFile == iIndexSubSTLs)
                            iIndexInputFile = iInputFilePos * 10;
                        break;
                    }
                }
            }
            // OnlyOneDummyModel uses strSTLInputFile, not the files passed in here.
            if (!bZuweisungErfolgreich)
                OnlyOneDummyModel(strSTLInputFile);
            return bZuweisungErfolgreich;
        }

        /// <summary>
        /// Reads merge rules from TORDATRAMerger.xml beside the running assembly. Returns false
        /// when the file is missing or reading fails, and true otherwise.
        /// </summary>
        public bool ReadTORDATRAMerger()
        {
            string strFileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\TORDATRAMerger.xml";
            if (!File.Exists(strFileName))
                return false;

            try
            {
                string strAttributName = "";
                string strMergeDescription = "";

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(strFileName);

                // Each child of MainObject is one rule, whose own children carry its properties
                // and pattern lists.
                foreach (XmlNode node1 in doc.DocumentElement.SelectNodes("Object[@name='MainObject']"))
                {
                    foreach (XmlNode node in node1)
                    {
                        ArrayList alExist = new ArrayList();
                        ArrayList alValid = new ArrayList();
                        ArrayList alInValid = new ArrayList();
                        int iPosCounter = 0;

                        foreach (XmlNode node2 in node)
                        {
                            // An Object child names the list that the values three levels below it
                            // join: ExistList, ValidList or InValidList. That name carries over to
                            // later children, and to later rules, until another Object replaces
                            // it; the description carries over the same way.
                            if (node2.Name == "Object")
                                strAttributName = node2.Attributes["name"].Value;
                            // A child without a name attribute throws. The catch logs it and
                            // returns false, keeping the rules already added.
                            switch (node2.Attributes["name"].Value)
                            {
                                case "Merge_Description":
                                    strMergeDescription = node2.Attributes["value"].Value;
                                    break;
                                case "Version":
                                    string strVersion = node2.Attributes["value"].Value;
                                    break;
                                case "PosCounter":
                                    // PosCounter picks the SortSTLFiles pass the rule applies to:
                                    // 0 is Prev, 1 is Next and 2 is Last. An unparsable value
                                    // gives 0.
                                    int.TryParse(node2.Attributes["value"].Value, out iPosCounter);
                                    break;
                            }

                            foreach (XmlNode node3 in node2)
                            {
                                foreach (XmlNode node4 in node3)
                                {
                                    foreach (XmlNode node5 in node4)
                                    {
                                        switch (strAttributName)
                                        {
                                            case "ExistList":
                                                alExist.Add(node5.Attributes["value"].Value);
                                                break;
                                            case "ValidList":
                                                alValid.Add(node5.Attributes["value"].Value);
                                                break;
                                            case "InValidList":
                                                alInValid.Add(node5.Attributes["value"].Value);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                        // One rule is appended per child of MainObject, even when all its lists
                        // are empty.
                        TORDATRAMerger actTORDATRAMerger = new TORDATRAMerger(strMergeDescription, iPosCounter, alExist, alValid, alInValid);
                        alTORDATRAMerger.Add(actTORDATRAMerger);
                    }
                }
            }
            catch (Exception Ex)
            {
                Program.ExceptionLogging(Ex);
                return false;
            }

            return true;
        }

        /// <summary>
        /// True only when the first model with this ID has more than one sub STL. A single sub STL
        /// or an unknown ID gives false.
        /// </summary>
        public bool NeedToMerge(string strModelElementID)
        {
            foreach (ModelElement actModelElement in ModelElements)
            {
                if (actModelElement.GetModelID() == strModelElementID)
                {
                    if (actModelElement.NameSubSTL != null && actModelElement.NameSubSTL.Length > 1)
                        return true;
                    return false;
                }
            }
            return false;
        }

        #region Exocad
        /// <summary>
        /// Builds one model per STL listed in the Exocad info files beside the given file, with
        /// teeth, material and color, and takes patient and priority from the dentalProject file.
        /// It shows a message box and returns false when a required file is missing or there are
        /// too many files. Models added before a missing STL stay in the list.
        /// </summary>
        internal bool GetJobDataExocad(string strNameExocadFile1, string strOrderDirectory)
        {
            string dentalProject = "";
            // Only a single .dentalProject file is taken. With none or several, the path stays
            // empty, and the check below reports it as missing before the count check runs.
            string[] FilesProject = Directory.GetFiles(Path.GetDirectoryName(strNameExocadFile1), "*.dentalProject");
            if (FilesProject.Length == 1)
                dentalProject = FilesProject[0];

            ArrayList filesInfo = new ArrayList();
           
            if (!File.Exists(strNameExocadFile1))
            {
                MessageBox.Show("Missing file: " + Path.GetFileName(strNameExocadFile1), "Error");
                return false;
            }

            if (!File.Exists(dentalProject))
            {
                MessageBox.Show("Missing file: dentalProject", "Error");
                return false;
            }

            string[] constructionInfoFiles = Directory.GetFiles(Path.GetDirectoryName(strNameExocadFile1), "*.constructionInfo");
            string[] partialInfoFiles = Directory.GetFiles(Path.GetDirectoryName(strNameExocadFile1), "*.partialInfo");
            string[] modelInfoFiles = Directory.GetFiles(Path.GetDirectoryName(strNameExocadFile1), "*.modelInfo");
            if (constructionInfoFiles.Length > 1 || modelInfoFiles.Length > 1 || FilesProject.Length > 1)
            {
                MessageBox.Show("More than 1 dentalProject file or more than 1 constructionInfo, modelInfo file in directory", "Error");
                return false;
            }

            // Up to two partialInfo files are accepted.
            if (partialInfoFiles.Length > 2)
            {
                MessageBox.Show("More than 2 partialInfo file in directory", "Error");
                return false;
            }

            // The info files are handled in this order: construction first, then the partials,
            // then the model file.
            if (constructionInfoFiles.Length == 1)
                filesInfo.Add(constructionInfoFiles[0]);
            if (partialInfoFiles.Length == 1 || partialInfoFiles.Length == 2)
                filesInfo.AddRange(partialInfoFiles);
            if (modelInfoFiles.Length == 1)
                filesInfo.Add(modelInfoFiles[0]);

            bIsExocad = true;

            foreach (string file1 in filesInfo)
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(file1);

                // The project file is loaded again for each info file.
                XmlDocument docProject = new XmlDocument();
                docProject.XmlResolver = null;
                docProject.Load(dentalProject);

                // The patient text is built as ID, then name, then first name, each followed by or
                // separated with a space. The later Patient/PatientId overwrites the
                // Treatment-level ID. It starts empty for each info file, so a project without an
                // ID does not repeat the name.
                strPatientLastName = "";
                if (docProject.SelectSingleNode("Treatment/PatientId") != null && docProject.SelectSingleNode("Treatment/PatientId").InnerText != "")
                    strPatientLastName = docProject.SelectSingleNode("Treatment/PatientId").InnerText + " ";
                if (docProject.SelectSingleNode("Treatment/Patient/PatientId") != null && docProject.SelectSingleNode("Treatment/Patient/PatientId").InnerText != "")
                    strPatientLastName = docProject.SelectSingleNode("Treatment/Patient/PatientId").InnerText + " ";
                if (docProject.SelectSingleNode("Treatment/Patient/PatientName") != null && docProject.SelectSingleNode("Treatment/Patient/PatientName").InnerText != "")
                    strPatientLastName += docProject.SelectSingleNode("Treatment/Patient/PatientName").InnerText + " ";
                if (docProject.SelectSingleNode("Treatment/Patient/PatientFirstName") != null && docProject.SelectSingleNode("Treatment/Patient/PatientFirstName").InnerText != "")
                    strPatientLastName += " " + docProject.SelectSingleNode("Treatment/Patient/PatientFirstName").InnerText;
                if (docProject.SelectSingleNode("Treatment/Fast_Lane") != null && docProject.SelectSingleNode("Treatment/Fast_Lane").InnerText != "")
                    strOrderImportance = docProject.SelectSingleNode("Treatment/Fast_Lane").InnerText;

                // Any Fast_Lane text without --- means High. Without a Fast_Lane node the earlier
                // value is tested instead, and the empty start value also gives High.
                if (strOrderImportance.Contains("---"))
                    strOrderImportance = "Normal";
                else
                    strOrderImportance = "High";

                XmlNodeList FilesDentalProject = docProject.SelectNodes("Treatment/Teeth/Tooth");
                XmlNodeList FilesConstructInfo = doc.SelectNodes("ConstuctionInfo/Teeth/Tooth");


                XmlNodeList XmlElemList;
                // Every file other than a partialInfo, the modelInfo file included, is read
                // through the ConstuctionInfo/ConstructionFileList path.
                if (Path.GetExtension(file1).ToLower() == ".partialinfo")
                    XmlElemList = doc.SelectNodes("PartialInfo/PartialFileList/PartialFile");
                else
                    XmlElemList = doc.SelectNodes("ConstuctionInfo/ConstructionFileList/ConstructionFile");

                // Partial frameworks get sequential tooth numbers per info file: from 11 for STL
                // names containing upper, from 41 otherwise. Example: two upper files and one
                // lower file give 11, 12 and 41.
                int UpperPartial = 11;
                int LowerPartial = 41;
                foreach (XmlNode Node1 in XmlElemList)
                {
                    string NameExocadMaterial1 = "";
                    string NameExocadSTLFile1 = "";
                    string NameExocadType1 = "";

                    ArrayList elems = new ArrayList();

                    if (Node1.SelectSingleNode("Filename") != null)
                        NameExocadSTLFile1 = Path.GetFileName(Node1.SelectSingleNode("Filename").InnerText);
                    else if (Node1.SelectSingleNode("FileName") != null)
                        NameExocadSTLFile1 = Path.GetFileName(Node1.SelectSingleNode("FileName").InnerText);

                    if (Node1.SelectSingleNode("Material") != null)
                        NameExocadMaterial1 = Node1.SelectSingleNode("Material").InnerText;
                    // MaterialName is the fallback when Material is missing or empty.
                    if ((NameExocadMaterial1 == "") && (Node1.SelectSingleNode("MaterialName") != null))
                        NameExocadMaterial1 = Node1.SelectSingleNode("MaterialName").InnerText;
                    if (Node1.SelectSingleNode("PartType") != null)
                        NameExocadType1 = Node1.SelectSingleNode("PartType").InnerText;

                    string ColorAbutment = "";
                    string ExocadColor = "";
                    string SubMasterModelMaterialColor = "";
                    if (file1.ToLower().EndsWith("partialinfo"))
                    {
                        ToothElement actToothElement1 = new ToothElement();
                        actToothElement1.ToothElementTypeID = "";
                        actToothElement1.ToothNumber = "";
                        actToothElement1.AbutmentKitID = "";
                        // A partial entry without material gets no tooth element. Wirobond C
                        // materials become RPD_maxillar on tooth 11 and RPD_M otherwise. WIRONIUM
                        // RP materials become RPD_U on 11 and RPD_L otherwise, and all others PD.
                        // A second upper partial, numbered 12, therefore gets the non-11 type.
                        if (NameExocadMaterial1 != "")
                        {
                            int tmpToothNumber;
                            if (NameExocadSTLFile1.ToLower().Contains("upper"))
                            {
                                tmpToothNumber = UpperPartial++;
                                actToothElement1.ToothNumber = tmpToothNumber.ToString();
                            }
                            else
                            {
                                tmpToothNumber = LowerPartial++;
                                actToothElement1.ToothNumber = tmpToothNumber.ToString();
                            }
                            if (NameExocadMaterial1.Contains("Wirobond C"))
                            {
                                if (actToothElement1.ToothNumber == "11") actToothElement1.ToothElementTypeID = "RPD_maxillar";
                                else actToothElement1.ToothElementTypeID = "RPD_M";
                            }
                            else
                            {
                                if (NameExocadMaterial1.ToUpper().Contains("WIRONIUM RP"))
                                {
                                    if (actToothElement1.ToothNumber == "11") actToothElement1.ToothElementTypeID = "RPD_U";
                                    else actToothElement1.ToothElementTypeID = "RPD_L";
                                }
                                else actToothElement1.ToothElementTypeID = "PD";
                            }
                            elems.Add(actToothElement1);
                        }
                    }
                    else if (file1.ToLower().EndsWith("modelinfo"))
                    {
                        ToothElement actToothElement1 = new ToothElement();
                        actToothElement1.ToothElementTypeID = "";
                        actToothElement1.ToothNumber = "";
                        actToothElement1.AbutmentKitID = "";
                        // The listed plateless and plate model types get a fixed model material;
                        // other types keep the file's material and an empty type. Each modelInfo
                        // entry adds one tooth element without a number.
                        switch (NameExocadType1)
                        {
                            case "ModelPlatelessDie":
                                actToothElement1.ToothElementTypeID = "DMD";
                                NameExocadMaterial1 = "FotoDentModel Beige";
                                break;
                            case "ModelPlatelessBase":
                            case "ModelPlateTypeStump":
                            case "ModelPlateTypeHealthy":
                                actToothElement1.ToothElementTypeID = "DMF";
                                NameExocadMaterial1 = "FotoDentModel Beige";
                                break;
                            default:
                                break;
                        }
                        elems.Add(actToothElement1);
                    }
                    else
                    {
                        foreach (XmlNode NodeSmall1 in Node1.SelectNodes("ToothNumbers/int"))
                        {
                            ToothElement actToothElement1 = new ToothElement();
                            actToothElement1.ToothElementTypeID = "";
                            actToothElement1.ToothNumber = "";
                            actToothElement1.AbutmentKitID = "";
                            // For each tooth number of the file, the construction tooth with the
                            // same number supplies the reconstruction type, and the project tooth
                            // with that number supplies the colors. A number with no match still
                            // adds an empty tooth element.
                            foreach (XmlNode xNode in FilesConstructInfo)
                            {
                                if (xNode.SelectSingleNode("Number") != null && xNode.SelectSingleNode("Number").InnerText == NodeSmall1.InnerText)
                                {
                                    foreach (XmlNode node3 in FilesDentalProject)
                                    {
                                        if (node3.SelectSingleNode("Number") != null && node3.SelectSingleNode("Number").InnerText == NodeSmall1.InnerText)
                                        {
                                            if (node3.SelectSingleNode("ColorAbutment") != null)
                                                ColorAbutment = node3.SelectSingleNode("ColorAbutment").InnerText;
                                            if (node3.SelectSingleNode("Color") != null)
                                                ExocadColor = node3.SelectSingleNode("Color").InnerText;
                                        }
                                    }

                                    int iToothnumber;
                                    // A tooth number that does not parse is stored as 0.
                                    if (!int.TryParse(NodeSmall1.InnerText, out iToothnumber))
                                        iToothnumber = 0;

                                    actToothElement1.ToothNumber = iToothnumber.ToString();
                                    if (xNode.SelectSingleNode("ReconstructionType") != null)
                                        actToothElement1.ToothElementTypeID = xNode.SelectSingleNode("ReconstructionType").InnerText;
                                    // Abutments and merged bars, except bar segments, take their
                                    // type from the implant geometry file name: no extension,
                                    // _Connect removed, then a material tag. Example:
                                    // Kit7_Connect.xyz with a titanium material gives Kit7_Titan.
                                    // The abutment color then replaces the tooth color.
                                    if (NameExocadType1.ToLower().Contains("abutment") || NameExocadType1.ToLower().Contains("mergedbar"))
                                        if (!(actToothElement1.ToothElementTypeID).ToLower().Contains("barsegment"))
                                            if (xNode.SelectSingleNode("FilenameImplantGeometry") != null)
                                            {
                                                string strtmp = xNode.SelectSingleNode("FilenameImplantGeometry").InnerText;
                                                strtmp = Path.GetFileNameWithoutExtension(strtmp);
                                                strtmp = strtmp.Replace("_Connect", "");

                                                if (NameExocadMaterial1.ToLower().Contains("zirkon"))
                                                    strtmp += "_Zirkon";
                                                else if (NameExocadMaterial1.ToLower().Contains("titan"))
                                                    strtmp += "_Titan";
                                                else if (NameExocadMaterial1.ToLower().Contains("mi+"))
                                                    strtmp += "_MI+";
                                                else
                                                    strtmp += "_" + NameExocadMaterial1;

                                                ExocadColor = ColorAbutment;
                                                actToothElement1.ToothElementTypeID = strtmp;
                                            }
                                }
                            }
                            elems.Add(actToothElement1);
                        }
                    }

                    // A color, when present, is kept as the model's color and also appended to the
                    // material text after a space.
                    if (ExocadColor != "")
                    {
                        SubMasterModelMaterialColor = ExocadColor;
                        NameExocadMaterial1 += " " + ExocadColor;
                    }

                    // The STL named in the info file must lie beside the given file; a missing one
                    // stops the method with a message.
                    string fileName1 = Path.GetDirectoryName(strNameExocadFile1) + "\\" + NameExocadSTLFile1;

                    if (File.Exists(fileName1))
                    {
                        ModelElement NewModelElement = new ModelElement("&&&EXOCAD&&&", NameExocadMaterial1, SubMasterModelMaterialColor, NameExocadSTLFile1);
                        NewModelElement.NameMasterSTL = fileName1;
                        ModelElements.Add(NewModelElement);
                        foreach (ToothElement actElem in elems)
                            NewModelElement.AddToothElement(actElem);
                    }
                    else
                    {
                        MessageBox.Show("Missing file \n\r" + fileName1);
                        return false;
                    }
                }
            }
            return true;
        }
        #endregion

        #region ThreeShape
        /// <summary>
        /// Reads a 3Shape .3OX order: patient, comments and priority, then one model per
        /// ModelElement whose STL exists beside the file, with material, shade and teeth. No catch
        /// surrounds this work, so failures while loading or querying the XML reach the caller. It
        /// returns false only when the file is missing or the folder does not hold exactly one .3OX
        /// file.
        /// </summary>
        internal bool GetJobData3Shape(string strName3ShapeFile, string strOrderDirectory)
        {
            if (!File.Exists(strName3ShapeFile))
            {
                MessageBox.Show("Missing file: 3OX", "Error");
                return false;
            }

            // Zero .3OX files in the folder end the method just as several do.
            if (Directory.GetFiles(Path.GetDirectoryName(strName3ShapeFile), "*.3OX").Length != 1)
            {
                MessageBox.Show("More than 1 3OX file in directory", "Error");
                return false;
            }

            bIs3OX = true;
            XmlDocument doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(strName3ShapeFile);

            // Binding df to the root element's namespace lets the XPath queries match elements in
            // the document's default namespace.
            XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
            ns.AddNamespace("df", doc.DocumentElement.NamespaceURI);
            ns.AddNamespace("xs", @"http://www.w3.org/2001/XMLSchema");
            ns.AddNamespace("xsi", @"http://www.w3.org/2001/XMLSchema-instance");

            XmlNode elem = doc.DocumentElement;
            string TSVersion;
            if (elem.SelectSingleNode("//df:DentalManagerERPInterface", ns) != null)
            {
                TSVersion = elem.SelectSingleNode("//df:Version", ns).InnerText;
            }
            else if (elem.SelectSingleNode("//df:RestorationOrder", ns) != null)
            {
                TSVersion = (elem.SelectSingleNode("//df:RestorationOrder", ns).Attributes.GetNamedItem("version").Value);
            }

            // Patient and order fields are read only when a ThreeShapeOrderNo element exists. The
            // first name is appended to the last name without a separator.
            if (elem.SelectSingleNode("//df:ThreeShapeOrderNo", ns) != null)
            {
                if (elem.SelectSingleNode("//df:Patient_LastName", ns) != null)
                    strPatientLastName = elem.SelectSingleNode("//df:Patient_LastName", ns).InnerText;
                if (elem.SelectSingleNode("//df:Patient_FirstName", ns) != null)
                    strPatientLastName += elem.SelectSingleNode("//df:Patient_FirstName", ns).InnerText;
                if (elem.SelectSingleNode("//df:Comments", ns) != null)
                {
                    strOrderComments = elem.SelectSingleNode("//df:Comments", ns).InnerText;
                    // Comments longer than 970 characters are cut to 950, while those of 951 to
                    // 970 stay whole. Example: 1000 characters become 950.
                    if (strOrderComments.Length > 970)
                        strOrderComments = strOrderComments.Substring(0, 950);
                }
                if (elem.SelectSingleNode("//df:OrderImportance", ns) != null)
                {
                    strOrderImportance = elem.SelectSingleNode("//df:OrderImportance", ns).InnerText;
                }

            }
            // If any CAMFile names an STL that exists in the order directory, ModelFileName
            // entries are ignored. Model file names then come only from CAMFiles,
            // CustomerSpecificOutput or the job ID info.
            XmlNodeList FilesCAM1 = elem.SelectNodes("//df:CAMFile", ns);
            bool bCAMFilesWithSTL1 = false;
            foreach (XmlNode Node1 in FilesCAM1)
            {
                if (Node1.Attributes != null)
                {
                    string CAMFile1 = Node1.Attributes[0].Value;
                    if (CAMFile1.ToUpper().EndsWith("STL") && File.Exists(strOrderDirectory + "\\" + Path.GetFileName(CAMFile1)))
                        bCAMFilesWithSTL1 = true;
                }
            }
            
            foreach (XmlNode Node1 in elem.SelectNodes("//df:ModelElement", ns))
            {
                string Material = "";
                string MQTSColor = "";
                string MyModelFileName = "";
                // -1 marks an element without a readable index.
                int ModelElementIndex = -1;
                ArrayList elems = new ArrayList();
                foreach (XmlNode NodeSmall1 in Node1.ChildNodes)
                {
                    switch (NodeSmall1.Name)
                    {
                        case "ModelElementIndex":
                            if (NodeSmall1.FirstChild != null)
                                int.TryParse(NodeSmall1.FirstChild.Value, out ModelElementIndex);
                            break;
                        case "Material":
                        case "MaterialExternalID":
                            if (NodeSmall1.FirstChild != null)
                                Material = NodeSmall1.FirstChild.Value;

                            // Material IDs may carry a Configuration prefix. Configuration_22_ is
                            // removed first, then a remaining Configuration_ followed by a one- or
                            // two-character number and an underscore. Example:
                            // Configuration_5_Zirkon and Configuration_12_Zirkon both become
                            // Zirkon.
                            if (Material.StartsWith("Configuration_22_") && Material.Length > 17)
                                Material = Material.Substring(17);
                            if (Material.StartsWith("Configuration_") && Material.Length > 17)
                            {
                                if (Material.Substring(15, 1) == "_") Material = Material.Substring(16);
                                else if (Material.Substring(16, 1) == "_") Material = Material.Substring(17);
                            }
                            break;
                        case "Color":
                            if (NodeSmall1.FirstChild != null)
                                MQTSColor = NodeSmall1.FirstChild.Value;
                            break;
                        case "ModelFileName":
                            // Only the first non-empty ModelFileName counts, and its last space,
                            // unless at index 0, becomes an underscore. Example: Model Upper
                            // A2.dcm becomes Model Upper_A2.
                            if (!bCAMFilesWithSTL1 && MyModelFileName == "" && NodeSmall1.FirstChild != null)
                            {
                                MyModelFileName = NodeSmall1.FirstChild.Value;
                                if (MyModelFileName != "")
                                {
                                    MyModelFileName = Path.GetFileNameWithoutExtension(MyModelFileName);
                                    int sIndex2 = MyModelFileName.LastIndexOf(" ");
                                    if (sIndex2 > 0)
                                    {
                                        string CacheColor = MyModelFileName.Substring(sIndex2 + 1);
                                        MyModelFileName = MyModelFileName.Substring(0, sIndex2) + "_" + CacheColor;
                                    }
                                }
                            }
                            break;
                        case "CustomerSpecificOutput":
                        case "CAMFiles":
                            // The last child whose first attribute ends in STL supplies the file
                            // name. It takes precedence over ModelFileName in either order, since
                            // ModelFileName is read only while no name is set.
                            foreach (XmlNode NameSmall3 in NodeSmall1.ChildNodes)
                            {
                                if (NameSmall3.Attributes != null)
                                {
                                    string CAMFile1= NameSmall3.Attributes[0].Value;
                                    if (CAMFile1.ToUpper().EndsWith("STL"))
                                    {
                                        MyModelFileName = Path.GetFileNameWithoutExtension(CAMFile1);
                                    }
                                }
                            }
                            break;
                        case "AdditionalModelElementInfo":
                            foreach (XmlNode NameSmall3 in NodeSmall1.ChildNodes)
                            {
                                // A child with more than two attributes whose first value is
                                // TORDATRA_JobID supplies its second attribute as the file name.
                                if (NameSmall3.Attributes.Count > 2)
                                {
                                    if (NameSmall3.Attributes[0].Value == "TORDATRA_JobID")
                                    {
                                        MyModelFileName = NameSmall3.Attributes[1].Value;
                                    }
                                }
                            }
                            break;
                    }
                }
                // Shade names may carry Configuration_22_ or another prefix. The text after the
                // last underscore is kept when it is at least six characters long. Example:
                // Shade_Color12 becomes Color12, which maps to C3. Names not in the table become
                // empty, so no shade is added.
                if (MQTSColor != "")
                {
                    if (MQTSColor.StartsWith("Configuration_22_"))
                        MQTSColor = MQTSColor.Substring(17);
                    if (MQTSColor.Length > 6)
                    {
                        int lb = MQTSColor.LastIndexOf("_");
                        if (lb > 0 && MQTSColor.Length > lb + 6)
                            MQTSColor = MQTSColor.Substring(lb + 1);
                    }
                    switch (MQTSColor)
                    {
                        case "Color0":
                            MQTSColor = "A0";
                            break;
                        case "Color1":
                            MQTSColor = "A1";
                            break;
                        case "Color2":
                            MQTSColor = "A2";
                            break;
                        case "Color3":
                            MQTSColor = "A3";
                            break;
                        case "Color4":
                            MQTSColor = "A3,5";
                            break;
                        case "Color5":
                            MQTSColor = "A4";
                            break;
                        case "Color6":
                            MQTSColor = "B1";
                            break;
                        case "Color7":
                            MQTSColor = "B2";
                            break;
                        case "Color8":
                            MQTSColor = "B3";
                            break;
                        case "Color9":
                            MQTSColor = "B4";
                            break;
                        case "Color10":
                            MQTSColor = "C1";
                            break;
                        case "Color11":
                            MQTSColor = "C2";
                            break;
                        case "Color12":
                            MQTSColor = "C3";
                            break;
                        case "Color13":
                            MQTSColor = "C4";
                            break;
                        case "Color14":
                            MQTSColor = "D2";
                            break;
                        case "Color15":
                            MQTSColor = "D3";
                            break;
                        case "Color16":
                            MQTSColor = "D4";
                            break;
                        case "Color20":
                            MQTSColor = "W";
                            break;
                        case "Color21":
                            MQTSColor = "RY1";
                            break;
                        case "Color22":
                            MQTSColor = "RY2";
                            break;
                        case "Color23":
                            MQTSColor = "RY3";
                            break;
                        case "Color24":
                            MQTSColor = "RY4";
                            break;
                        case "Color25":
                            MQTSColor = "RB1";
                            break;
                        case "Color26":
                            MQTSColor = "RB2";
                            break;
                        case "Color30":
                            MQTSColor = "BL1";
                            break;
                        case "Color31":
                            MQTSColor = "BL2";
                            break;
                        case "Color32":
                            MQTSColor = "BL3";
                            break;
                        case "Color33":
                            MQTSColor = "BL4";
                            break;
                        case "Color40":
                            MQTSColor = "0";
                            break;
                        case "Color41":
                            MQTSColor = "1";
                            break;
                        case "Color42":
                            MQTSColor = "2";
                            break;
                        case "Color43":
                            MQTSColor = "3";
                            break;
                        case "Color44":
                            MQTSColor = "4";
                            break;
                        case "Color52":
                            MQTSColor = "OM2";
                            break;
                        case "Color53":
                            MQTSColor = "OM3";
                            break;
                        case "Color61":
                            MQTSColor = "100";
                            break;
                        case "Color62":
                            MQTSColor = "200";
                            break;
                        case "Color63":
                            MQTSColor = "300";
                            break;
                        case "Color64":
                            MQTSColor = "400";
                            break;
                        case "Color65":
                            MQTSColor = "Bleach";
                            break;
                        case "Color71":
                            MQTSColor = "150";
                            break;
                        case "Color72":
                            MQTSColor = "250";
                            break;
                        case "Color73":
                            MQTSColor = "350";
                            break;
                        case "Color74":
                            MQTSColor = "450";
                            break;
                        case "Color75":
                            MQTSColor = "550";
                            break;
                        case "Color76":
                            MQTSColor = "White";
                            break;
                        default:
                            MQTSColor = "";
                            break;
                    }
                }

                // The shade is appended to the material only for materials Defines marks as
                // colored, but it is passed as the model's color either way.
                if (Defines.IsMaterialWithColor(Material) && MQTSColor != "")
                    Material += " " + MQTSColor;
               
                foreach (XmlNode NodeSmall1 in Node1.ChildNodes)
                {
                    if (NodeSmall1.Name == "TypeIDs")
                    {
                        foreach (XmlNode NameSmall2 in NodeSmall1.ChildNodes)
                        {
                            ToothElement actToothElement = new ToothElement();
                            actToothElement.ToothElementTypeID = "";
                            actToothElement.ToothNumber = "";
                            actToothElement.AbutmentKitID = "";
                            string TypeClass = "";
                            string TypeID = "";

                            // Tooth data sits in the attributes of each TypeIDs child. A UNN that
                            // does not parse is skipped. For the USA customer group it is kept as
                            // it is, and for other groups it is converted to FDI.
                            foreach (XmlAttribute actAttrib in NameSmall2.Attributes)
                            {
                                int nToothNumber;
                                switch (actAttrib.Name.ToUpper())
                                {
                                    case "UNN":
                                        if (!int.TryParse(actAttrib.Value, out nToothNumber))
                                            continue;
                                        // USA FDI !!!!
                                        if (Program.CustomerGroup == Defines.CustomerGroup.USA)
                                            actToothElement.ToothNumber = nToothNumber.ToString();
                                        else
                                            actToothElement.ToothNumber = TranslateUNNtoFDI(nToothNumber).ToString();
                                        break;
                                    case "TYPEID":
                                        TypeID = actAttrib.Value;
                                        break;
                                    case "TYPECLASS":
                                        TypeClass = actAttrib.Value;
                                        break;
                                    case "ABUTMENTKITID":
                                        actToothElement.AbutmentKitID = actAttrib.Value;
                                        break;
                                }
                            }

                            // The tests run in this order, so more specific classes must come
                            // first: TemporaryVPrepCrownPontic is tested before
                            // TemporaryVPrepCrown, which it contains. Exact names use ==, the
                            // others Contains, and unknown classes keep TypeClass/TypeID.
                            // Abutments take their kit ID without Configuration_22_.
                            if (TypeClass.Contains("Abutment") || actToothElement.ToothElementTypeID.Contains("Abutment"))
                                actToothElement.ToothElementTypeID = actToothElement.AbutmentKitID.Replace("Configuration_22_", "");
                            else if (TypeClass.Contains("Clasp") || TypeClass.Contains("ArtificialTooth"))
                                actToothElement.ToothElementTypeID = "PD";
                            else if (TypeClass.Contains("PostAndCoreStandard") || TypeClass.Contains("PostAndCoreAnatomical") || TypeClass.Contains("PostAndCoreRetainedCrown"))
                                actToothElement.ToothElementTypeID = "PC";
                            else if (TypeClass.Contains("TemporaryVPrepCrownPontic"))
                                actToothElement.ToothElementTypeID = "BK";
                            else if (TypeClass.Contains("TemporaryVPrepCrown"))
                                actToothElement.ToothElementTypeID = "K";
                            else if (TypeClass.Contains("TemporaryCrownPontic"))
                                actToothElement.ToothElementTypeID = "BK";
                            else if (TypeClass == "Inlay")
                                actToothElement.ToothElementTypeID = "I";
                            else if (TypeClass == "Onlay")
                                actToothElement.ToothElementTypeID = "V";
                            else if (TypeClass == "Veneer")
                                actToothElement.ToothElementTypeID = "V";
                            else if (TypeClass == "Crown")
                            {
                                if (TypeID.Contains("Dentinkern"))
                                    actToothElement.ToothElementTypeID = "KD";
                                else
                                    if (TypeID.Contains("SecondaryCrown"))
                                        actToothElement.ToothElementTypeID = "TKS";
                                    else
                                        actToothElement.ToothElementTypeID = "K";
                            }
                            else if (TypeClass.Contains("CrownPontic"))
                            {
                                if (TypeID.Contains("Dentinkern"))
                                    actToothElement.ToothElementTypeID = "BD";
                                else
                                    actToothElement.ToothElementTypeID = "BK";
                            }
                            else if (TypeClass == "Coping")
                            {
                                if (TypeID.Contains("SecondaryCoping"))
                                    actToothElement.ToothElementTypeID = "TKS";
                                else
                                    actToothElement.ToothElementTypeID = "KM";
                            }
                            else if (TypeClass == "Pontic")
                            {
                                if (TypeID.Contains("Dentinkern"))
                                    actToothElement.ToothElementTypeID = "BD";
                                else
                                    actToothElement.ToothElementTypeID = "BM";
                            }
                            else if (TypeClass.ToLower() == "waxup")
                                actToothElement.ToothElementTypeID = "KM";
                            else if (TypeClass == "TelescopeCrown")
                            {
                                if (TypeID.Contains("PrimaryTelescope"))
                                    actToothElement.ToothElementTypeID = "TKP";
                                else
                                    actToothElement.ToothElementTypeID = "TK";
                            }
                            else
                                actToothElement.ToothElementTypeID = TypeClass + "/" + TypeID;
                            // Gingiva entries, in any letter case, are not added as teeth.
                            if (TypeClass.ToLower() != "gingiva")
                                elems.Add(actToothElement);
                        }
                    }
                }
                // The STL must lie beside the .3OX file under the derived name. Otherwise the
                // element is skipped with a message, or silently when CAM STLs exist and no name
                // was found.
                string fileName = Path.GetDirectoryName(strName3ShapeFile) + "\\" + MyModelFileName + ".stl";
                if (File.Exists(fileName))
                {
                    ModelElement newModelElement = new ModelElement("&&&3OX&&&", Material, MQTSColor, MyModelFileName);
                    newModelElement.NameMasterSTL = fileName;
                    newModelElement.ModelElementIndex = ModelElementIndex;
                    ModelElements.Add(newModelElement);
                    foreach (ToothElement elem1 in elems)
                        newModelElement.AddToothElement(elem1);
                }
                else
                {
                    if (!(bCAMFilesWithSTL1 && MyModelFileName == ""))
                        MessageBox.Show("Missing file \n\r" + fileName);
                    continue;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts a UNN tooth number to FDI: 1-8 become 18-11, 9-16 become 21-28, 17-24 become
        /// 38-31 and 25-32 become 41-48. Values from 33 to 99 give UNN plus 16, and 0 or anything
        /// outside 0 to 99 gives 0. Example: 3 becomes 16, and 30 becomes 46.
        /// </summary>
        static int TranslateUNNtoFDI(int UNN)
        {
            if (UNN < 0 || UNN > 99)
                return 0;

            int iFDI = 0;

            if (UNN > 0 && UNN < 9)
                iFDI = 19 - UNN;
            if (UNN > 8 && UNN < 17)
                iFDI = 12 + UNN;
            if (UNN > 16 && UNN < 25)
                iFDI = 55 - UNN;
            if (UNN > 24 && UNN < 33)
                iFDI = 16 + UNN;
            if (UNN > 32)
                iFDI = 16 + UNN;

            if (iFDI > 0)
                return iFDI;

            return 0;
        }
        #endregion
    }
}
