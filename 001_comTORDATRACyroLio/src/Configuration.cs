/*
 * Holds the program's settings in memory and persists them as one XML file in a machine-wide
 * application-data folder. ReadConfiguration builds a fresh instance into Program.ProgramConfig
 * and fills it in this order: labs, extra materials, general values, the two addresses and the
 * hide lists. It may then adjust Program.CustomerGroup from the invoice country. SaveConfiguration
 * writes the same sections from the instance it is called on, first to a temporary file, and then
 * widens the file's access rights. Lab selection survives a save and reload only through list
 * order, because the selected lab is written first and reading marks the first lab added as
 * selected.
 */
using System;
using System.IO;
using System.Collections;
using System.Xml;
using System.Security.AccessControl;
using System.Security.Principal;

namespace com.TORDATRA.CyroLio
{
    /// <summary>
    /// All lists and both addresses are created in the constructor, so none is null unless a caller
    /// assigns null to the public hide lists.
    /// </summary>
    public class Configuration
    {
        /// <summary>
        /// General settings are kept as raw strings and are read and written verbatim in the
        /// General section; Automatic and FastLane are not parsed into other types here.
        /// </summary>
        string strLanguage;
        string strMail;
        string strTaxID;
        string strTel;
        string strTelMobil;
        string strScannerType;
        string strOrderNumber;
        string strAutomatic;
        string strFastLane;

        /// <summary>
        /// Extra material names in insertion order; duplicates are possible because AddMoreMaterial
        /// does not check for them.
        /// </summary>
        ArrayList MoreMaterials;
        Address DeliveryAddress;
        Address InvoiceAddress;
        
        /// <summary>
        /// Public lists filled from HideMaterial and HideIndication elements; any caller can change
        /// them directly, and SaveConfiguration writes whatever strings they hold.
        /// </summary>
        public ArrayList HideMaterials;
        public ArrayList HideIndications;

        /// <summary>
        /// Defaults to STL, and ReadConfiguration also maps any unrecognised FileOpenType text to
        /// STL.
        /// </summary>
        FileOpenType fileOpenType;

        /// <summary>
        /// Lab objects in insertion order. Position matters: the first lab added is marked
        /// selected, and SetLabSelected and SetLabDefault address labs by index.
        /// </summary>
        ArrayList Labs;

        public Configuration()
        {
            strLanguage = "";
            strMail = "";
            strTaxID = "";
            strTel = "";
            strTelMobil = "";
            strScannerType = "";
            strOrderNumber = "";
            strAutomatic = "";
            strFastLane = "";
            MoreMaterials = new ArrayList();
            DeliveryAddress = new Address();
            InvoiceAddress = new Address();
            HideIndications = new ArrayList();
            HideMaterials = new ArrayList();
            Labs = new ArrayList();
            fileOpenType = FileOpenType.STL;
        }

        /// <summary>
        /// Replaces the address object instead of editing it, so an Address obtained earlier
        /// through GetDeliveryAddress keeps its old values.
        /// </summary>
        public void SetDeliveryAddress(string strStreetIn, string strNumberIn, string strZipIn, string strCityIn, string strStateIn, string strCountryIn)
        {
            DeliveryAddress = new Address(strStreetIn, strNumberIn, strZipIn, strCityIn, strStateIn, strCountryIn);
        }

        /// <summary>
        /// Same replacement behaviour for the invoice address, whose Country also drives the
        /// customer-group switch at the end of ReadConfiguration.
        /// </summary>
        public void SetInvoiceAddress(string strStreetIn, string strNumberIn, string strZipIn, string strCityIn, string strStateIn, string strCountryIn)
        {
            InvoiceAddress = new Address(strStreetIn, strNumberIn, strZipIn, strCityIn, strStateIn, strCountryIn);
        }

        /// <summary>
        /// Appends without a duplicate check and does not save; SaveConfiguration must be called to
        /// persist the change.
        /// </summary>
        public void AddMoreMaterial(string strMaterialIn)
        {
            MoreMaterials.Add(strMaterialIn);
        }

        public int GetMoreMaterialCount()
        {
            return MoreMaterials.Count;
        }

        /// <summary>
        /// Returns empty text for a negative or too-large index instead of throwing; with two
        /// entries, for example, index 2 yields an empty string.
        /// </summary>
        public string GetMoreMaterial(int iIndex)
        {
            if (MoreMaterials != null)
                if (iIndex >= 0 && MoreMaterials.Count > iIndex)
                    return (string)MoreMaterials[iIndex];

            return "";
        }

        /// <summary>
        /// ArrayList.Remove drops only the first equal string and does nothing if the name is
        /// absent; nothing is saved here.
        /// </summary>
        public void RemoveMoreMaterial(string strMaterialName)
        {
            MoreMaterials.Remove(strMaterialName);
        }

        /// <summary>
        /// The first lab added to an empty list is marked selected, which is how ReadConfiguration
        /// restores the selection after SaveConfiguration wrote the selected lab first. The default
        /// flag is taken as given, so several labs may carry it until SetLabDefault is called.
        /// </summary>
        public Lab AddLab(string strCompanyIn, string strPasswortIn, string strTORDATRAIn, bool bDefaultLabIn)
        {
            Lab lab = new Lab(strCompanyIn, strPasswortIn, strTORDATRAIn, bDefaultLabIn);
            if (Labs.Count == 0)
            {
                lab.Selected = true;
            }
            Labs.Add(lab);
            return lab;
        }

        /// <summary>
        /// Looks for an entry with the same company and password; on a match it removes the passed
        /// object, writes the whole configuration to disk at once and stops. Returning straight
        /// after the removal also keeps the foreach from continuing over a list it has just
        /// changed, which would throw.
        /// </summary>
        public void RemoveLab(Lab LabToBeRemoved)
        {
            foreach (Lab lab in Labs)
            {
                if (lab.Company == LabToBeRemoved.Company && lab.Password == LabToBeRemoved.Password)
                {
                    Labs.Remove(LabToBeRemoved);
                    SaveConfiguration();
                    return;
                }
            }
        }

        public int GetLabCount()
        {
            return Labs.Count;
        }

        /// <summary>
        /// Returns the live list, not a copy, so changes made through it affect this configuration
        /// and what SaveConfiguration writes.
        /// </summary>
        public ArrayList GetLabs()
        {
            return Labs;
        }

        /// <summary>
        /// Returns the first lab flagged selected, or a new blank lab that is not in the list when
        /// none is flagged; changes made to that blank lab are not kept.
        /// </summary>
        public Lab GetSelectedLab()
        {
            Lab lab = new Lab("", "", "", false);
            foreach (Lab lab2 in Labs)
            {
                if (lab2.Selected == true)
                {
                    return lab2;
                }
            }

            return lab;
        }

        /// <summary>
        /// Same lookup for the default flag. The blank fallback has an empty password, which
        /// ReadConfiguration uses to detect that no lab was read as default.
        /// </summary>
        public Lab GetDefaultLab()
        {
            Lab lab = new Lab("", "", "", false);
            foreach (Lab lab2 in Labs)
            {
                if (lab2.Default == true)
                {
                    return lab2;
                }
            }

            return lab;
        }

        /// <summary>
        /// Sets the flag on the lab at iIndex and clears it on all others, using IndexOf to find
        /// each lab's position. An index outside the list, such as 3 with three labs, leaves no lab
        /// selected.
        /// </summary>
        public void SetLabSelected(int iIndex)
        {
            foreach (Lab lab in Labs)
            {
                if (Labs.IndexOf(lab) == iIndex)
                {
                    lab.Selected = true;
                }
                else
                {
                    lab.Selected = false;
                }
            }
        }

        /// <summary>
        /// Same exclusive marking for the default flag. ReadConfiguration calls it with 0 when no
        /// lab was read as default, which makes the first lab the default, or does nothing when the
        /// file listed no labs.
        /// </summary>
        public void SetLabDefault(int iIndex)
        {
            foreach (Lab lab in Labs)
            {
                if (Labs.IndexOf(lab) == iIndex)
                {
                    lab.Default = true;
                }
                else
                {
                    lab.Default = false;
                }
            }
        }

        /// <summary>
        /// Returns the stored object itself, so setting its properties changes this configuration
        /// directly.
        /// </summary>
        public Address GetDeliveryAddress
        {
            get
            {
                return DeliveryAddress;
            }
        }

        public Address GetInvoiceAddress
        {
            get
            {
                return InvoiceAddress;
            }
        }

        public string Language
        {
            set
            {
                strLanguage = value;
            }
            get
            {
                return strLanguage;
            }
        }

        public string Mail
        {
            set
            {
                strMail = value;
            }
            get
            {
                return strMail;
            }
        }

        public string TaxID
        {
            set
            {
                strTaxID = value;
            }
            get
            {
                return strTaxID;
            }
        }

        public string Tel
        {
            set
            {
                strTel = value;
            }
            get
            {
                return strTel;
            }
        }

        public string TelMobil
        {
            set
            {
                strTelMobil = value;
            }
            get
            {
                return strTelMobil;
            }
        }

        public string ScannerType
        {
            set
            {
                strScannerType = value;
            }
            get
            {
                return strScannerType;
            }
        }

        public string OrderNumber
        {
            set
            {
                strOrderNumber = value;
            }
            get
            {
                return strOrderNumber;
            }
        }

        public string Automatic
        {
            set
            {
                strAutomatic = value;
            }
            get
            {
                return strAutomatic;
            }
        }

        public string FastLane
        {
            set
            {
                strFastLane = value;
            }
            get
            {
                return strFastLane;
            }
        }

        /// <summary>
        /// SaveConfiguration writes the ToString of this value. ReadConfiguration recognises only
        /// the ThreeOX and ConstructionInfo names and maps anything else to STL.
        /// </summary>
        public FileOpenType FileOpenType
        {
            get
            {
                return fileOpenType;
            }
            set
            {
                fileOpenType = value;
            }
        }

        /// <summary>
        /// Under the common application-data directory, so every user of the computer shares one
        /// Configuration.xml; the parts are joined with backslashes, Windows-style.
        /// </summary>
        internal static readonly string ConfigPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\TORDATRA-Medical\FileGenerator";

        /// <summary>
        /// Returns true only when the file exists and every required section parsed. It first
        /// replaces Program.ProgramConfig with a new instance, whatever instance it is called on.
        /// An early false leaves that new instance partly filled, keeping whatever labs or values
        /// were read before the failing section.
        /// </summary>
        public bool ReadConfiguration()
        {
            try
            {
                Program.ProgramConfig = new Configuration();

                if (File.Exists(ConfigPath + @"\Configuration.xml") == true)
                {
                    XmlDocument xmlDocument = new XmlDocument();
                    // Switches off resolution of external DTDs and entities while the file is
                    // loaded.
                    xmlDocument.XmlResolver = null;
                    xmlDocument.Load(ConfigPath + @"\Configuration.xml");

                    foreach (XmlNode xmlNodeLab in xmlDocument.SelectNodes(@"Configuration/Labs/Lab"))
                    {
                        string strCompany = "";
                        string strPassword = "";
                        string strTORDATRA = "";

                        // All four child elements must be present; a lab missing any of them ends
                        // the whole read with false, and the labs added before it stay in place.
                        // The Selected element written on save is not read here.
                        if ((xmlNodeLab.SelectSingleNode("Company") != null) &&
                            (xmlNodeLab.SelectSingleNode("Password") != null) &&
                            (xmlNodeLab.SelectSingleNode("TORDATRA") != null) &&
                            (xmlNodeLab.SelectSingleNode("Default") != null))
                        {
                            strCompany = xmlNodeLab.SelectSingleNode("Company").InnerText;
                            strPassword = xmlNodeLab.SelectSingleNode("Password").InnerText;
                            strTORDATRA = xmlNodeLab.SelectSingleNode("TORDATRA").InnerText;
                            bool Default;
                            // TryParse accepts True or False in any case, matching bool.ToString
                            // on save; unreadable text leaves Default false.
                            bool.TryParse(xmlNodeLab.SelectSingleNode("Default").InnerText, out Default);
                            Program.ProgramConfig.AddLab(strCompany, strPassword, strTORDATRA, Default);
                        }
                        else
                            return false;
                    }

                    // GetDefaultLab hands back a blank lab with an empty password when none is
                    // flagged, so in that case the first lab becomes the default.
                    if (Program.ProgramConfig.GetDefaultLab().Password == "")
                    {
                        Program.ProgramConfig.SetLabDefault(0);
                    }

                    // MoreMaterials is optional; a missing section simply adds nothing.
                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes(@"Configuration/MoreMaterials/MoreMaterial"))
                    {
                        Program.ProgramConfig.AddMoreMaterial(xmlNode.InnerText);
                    }

                    // General is required. Children with unknown names are ignored, and any
                    // setting not present keeps its empty default.
                    XmlNode xmlNodeGeneral = xmlDocument.SelectSingleNode(@"Configuration/General");
                    if (xmlNodeGeneral == null)
                    {
                        return false;
                    }
                    else
                    {
                        foreach (XmlNode xmlNodeGeneralItem in xmlNodeGeneral.ChildNodes)
                        {
                            switch (xmlNodeGeneralItem.Name)
                            {
                                case "Language":
                                    Program.ProgramConfig.Language = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "Mail":
                                    Program.ProgramConfig.Mail = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "TaxID":
                                    Program.ProgramConfig.TaxID = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "Tel":
                                    Program.ProgramConfig.Tel = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "TelMobil":
                                    Program.ProgramConfig.TelMobil = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "ScannerType":
                                    Program.ProgramConfig.ScannerType = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "OrderNumber":
                                    Program.ProgramConfig.OrderNumber = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "Automatic":
                                    Program.ProgramConfig.Automatic = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "FastLane":
                                    Program.ProgramConfig.FastLane = xmlNodeGeneralItem.InnerText;
                                    break;
                                case "FileOpenType":
                                    // Matches the enum names SaveConfiguration writes, exactly;
                                    // STL, empty text and any unknown value all give STL.
                                    switch (xmlNodeGeneralItem.InnerText)
                                    {
                                        case "ThreeOX":
                                            Program.ProgramConfig.FileOpenType = FileOpenType.ThreeOX;
                                            break;
                                        case "ConstructionInfo":
                                            Program.ProgramConfig.FileOpenType = FileOpenType.ConstructionInfo;
                                            break;
                                        default:
                                            Program.ProgramConfig.FileOpenType = FileOpenType.STL;
                                            break;
                                    }
                                    break;
                            }
                        }
                    }

                    // Delivery and Invoice are both required with all six parts. A missing section
                    // or part returns false, while the values read so far stay in
                    // Program.ProgramConfig.
                    XmlNode xmlNodeDelivery = xmlDocument.SelectSingleNode(@"Configuration/Delivery");
                    if (xmlNodeDelivery != null)
                    {
                        if ((xmlNodeDelivery.SelectSingleNode("Street") != null) &&
                            (xmlNodeDelivery.SelectSingleNode("Number") != null) &&
                            (xmlNodeDelivery.SelectSingleNode("Zip") != null) &&
                            (xmlNodeDelivery.SelectSingleNode("City") != null) &&
                            (xmlNodeDelivery.SelectSingleNode("State") != null) &&
                            (xmlNodeDelivery.SelectSingleNode("Country") != null))
                        {
                            // Writing the private field of another instance works because this
                            // code is inside Configuration.
                            Program.ProgramConfig.DeliveryAddress = new Address(
                                xmlNodeDelivery.SelectSingleNode("Street").InnerText,
                                xmlNodeDelivery.SelectSingleNode("Number").InnerText,
                                xmlNodeDelivery.SelectSingleNode("Zip").InnerText,
                                xmlNodeDelivery.SelectSingleNode("City").InnerText,
                                xmlNodeDelivery.SelectSingleNode("State").InnerText,
                                xmlNodeDelivery.SelectSingleNode("Country").InnerText);
                        }
                        else
                            return false;
                    }
                    else
                        return false;

                    XmlNode xmlNodeInvoice = xmlDocument.SelectSingleNode(@"Configuration/Invoice");
                    if (xmlNodeInvoice != null)
                    {
                        if ((xmlNodeInvoice.SelectSingleNode("Street") != null) &&
                            (xmlNodeInvoice.SelectSingleNode("Number") != null) &&
                            (xmlNodeInvoice.SelectSingleNode("Zip") != null) &&
                            (xmlNodeInvoice.SelectSingleNode("City") != null) &&
                            (xmlNodeInvoice.SelectSingleNode("State") != null) &&
                            (xmlNodeInvoice.SelectSingleNode("Country") != null))
                        {
                            Program.ProgramConfig.InvoiceAddress = new Address(
                                xmlNodeInvoice.SelectSingleNode("Street").InnerText,
                                xmlNodeInvoice.SelectSingleNode("Number").InnerText,
                                xmlNodeInvoice.SelectSingleNode("Zip").InnerText,
                                xmlNodeInvoice.SelectSingleNode("City").InnerText,
                                xmlNodeInvoice.SelectSingleNode("State").InnerText,
                                xmlNodeInvoice.SelectSingleNode("Country").InnerText);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }

                    // Both hide lists are optional and are appended in document order.
                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes(@"Configuration/HideMaterials/HideMaterial"))
                    {
                        Program.ProgramConfig.HideMaterials.Add(xmlNode.InnerText);
                    }

                    foreach (XmlNode xmlNode in xmlDocument.SelectNodes(@"Configuration/HideIndications/HideIndication"))
                    {
                        Program.ProgramConfig.HideIndications.Add(xmlNode.InnerText);
                    }
                }
                else
                    return false;

                // Reached only after a complete read. The country must match exactly: an invoice
                // country of Deutschland moves the General group to Deutschland, and Canada moves
                // the USA group to Canada. Other groups and countries are left unchanged.
                if (Program.CustomerGroup == Defines.CustomerGroup.General && Program.ProgramConfig.GetInvoiceAddress.Country == "Deutschland")
                {
                    Program.CustomerGroup = Defines.CustomerGroup.Deutschland;
                }

                if (Program.CustomerGroup == Defines.CustomerGroup.USA && Program.ProgramConfig.GetInvoiceAddress.Country == "Canada")
                {
                    Program.CustomerGroup = Defines.CustomerGroup.Canada;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception while loading or parsing, such as malformed XML, is logged and
                // reported as false.
                Program.ExceptionLogging(ex);
                return false;
            }
        }

        /// <summary>
        /// Builds the whole document from this instance and overwrites the file. Every error is
        /// logged and swallowed, so callers get no signal that saving failed.
        /// </summary>
        public void SaveConfiguration()
        {
            try
            {
                XmlNode xmlNode;

                XmlDocument xmlDocument = new XmlDocument();

                XmlNode docNode = xmlDocument.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDocument.AppendChild(docNode);

                XmlNode xmlNodeConfiguration = xmlDocument.CreateNode(XmlNodeType.Element, "Configuration", null);
                xmlDocument.AppendChild(xmlNodeConfiguration);

                XmlNode xmlNodeLabs = xmlDocument.CreateNode(XmlNodeType.Element, "Labs", null);
                xmlNodeConfiguration.AppendChild(xmlNodeLabs);

                // Clone is shallow: reordering the copy leaves the order of Labs unchanged, but
                // the Lab objects are shared.
                ArrayList aryOrder = (ArrayList)Labs.Clone();

                // Moves the selected lab to the front so that ReadConfiguration, which marks the
                // first lab added as selected, restores the choice. For example, labs A, B, C with
                // C selected are written as C, A, B; a selected lab already at index 0 needs no
                // move.
                for (int i = 0; i < aryOrder.Count; i++)
                {
                    if (((Lab)aryOrder[i]).Selected && i != 0)
                    {
                        Lab labtemp = (Lab)aryOrder[i];
                        aryOrder.RemoveAt(i);
                        aryOrder.Insert(0, labtemp);
                        // Stops after the first selected lab found, so at most one lab is moved.
                        break;
                    }
                }

                // Each lab becomes a Lab element with Company, Password, TORDATRA, Selected and
                // Default children; ReadConfiguration needs all of them except Selected.
                foreach (Lab lab in aryOrder)
                {
                    XmlNode xmlNodeLab = xmlDocument.CreateNode(XmlNodeType.Element, "Lab", null);

                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Company", null);
                    xmlNode.InnerText = lab.Company;
                    xmlNodeLab.AppendChild(xmlNode);

                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Password", null);
                    xmlNode.InnerText = lab.Password;
                    xmlNodeLab.AppendChild(xmlNode);

                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "TORDATRA", null);
                    xmlNode.InnerText = lab.TORDATRA;
                    xmlNodeLab.AppendChild(xmlNode);

                    // Written for each lab but not read back; the order chosen above is what
                    // carries the selection.
                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Selected", null);
                    xmlNode.InnerText = lab.Selected.ToString();
                    xmlNodeLab.AppendChild(xmlNode);

                    xmlNodeLabs.AppendChild(xmlNodeLab);

                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Default", null);
                    xmlNode.InnerText = lab.Default.ToString();
                    xmlNodeLab.AppendChild(xmlNode);

                    xmlNodeLabs.AppendChild(xmlNodeLab);
                }

                // ReadConfiguration finds each section by its path, so the order of sections in
                // the file does not matter for reading.
                XmlNode xmlNodeMoreMaterials = xmlDocument.CreateNode(XmlNodeType.Element, "MoreMaterials", null);
                xmlNodeConfiguration.AppendChild(xmlNodeMoreMaterials);
                foreach (string strMaterialName in MoreMaterials)
                {
                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "MoreMaterial", null);
                    xmlNode.InnerText = strMaterialName;
                    xmlNodeMoreMaterials.AppendChild(xmlNode);
                }

                XmlNode xmlNodeGeneral = xmlDocument.CreateNode(XmlNodeType.Element, "General", null);
                xmlNodeConfiguration.AppendChild(xmlNodeGeneral);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Language", null);
                xmlNode.InnerText = Language;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Mail", null);
                xmlNode.InnerText = Mail;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "TaxID", null);
                xmlNode.InnerText = TaxID;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Tel", null);
                xmlNode.InnerText = Tel;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "TelMobil", null);
                xmlNode.InnerText = TelMobil;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "ScannerType", null);
                xmlNode.InnerText = ScannerType;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "OrderNumber", null);
                xmlNode.InnerText = OrderNumber;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Automatic", null);
                xmlNode.InnerText = Automatic;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "FastLane", null);
                xmlNode.InnerText = FastLane;
                xmlNodeGeneral.AppendChild(xmlNode);

                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "FileOpenType", null);
                // Writes the enum member name, such as STL or ThreeOX, which ReadConfiguration
                // maps back to the same value.
                xmlNode.InnerText = this.FileOpenType.ToString();
                xmlNodeGeneral.AppendChild(xmlNode);

                XmlNode xmlNodeDelivery = xmlDocument.CreateNode(XmlNodeType.Element, "Delivery", null);
                xmlNodeConfiguration.AppendChild(xmlNodeDelivery);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Street", null);
                xmlNode.InnerText = DeliveryAddress.Street;
                xmlNodeDelivery.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Number", null);
                xmlNode.InnerText = DeliveryAddress.Number;
                xmlNodeDelivery.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Zip", null);
                xmlNode.InnerText = DeliveryAddress.Zip;
                xmlNodeDelivery.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "City", null);
                xmlNode.InnerText = DeliveryAddress.City;
                xmlNodeDelivery.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "State", null);
                xmlNode.InnerText = DeliveryAddress.State;
                xmlNodeDelivery.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Country", null);
                xmlNode.InnerText = DeliveryAddress.Country;
                xmlNodeDelivery.AppendChild(xmlNode);

                XmlNode xmlNodeInvoice = xmlDocument.CreateNode(XmlNodeType.Element, "Invoice", null);
                xmlNodeConfiguration.AppendChild(xmlNodeInvoice);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Street", null);
                xmlNode.InnerText = InvoiceAddress.Street;
                xmlNodeInvoice.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Number", null);
                xmlNode.InnerText = InvoiceAddress.Number;
                xmlNodeInvoice.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Zip", null);
                xmlNode.InnerText = InvoiceAddress.Zip;
                xmlNodeInvoice.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "City", null);
                xmlNode.InnerText = InvoiceAddress.City;
                xmlNodeInvoice.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "State", null);
                xmlNode.InnerText = InvoiceAddress.State;
                xmlNodeInvoice.AppendChild(xmlNode);
                xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "Country", null);
                xmlNode.InnerText = InvoiceAddress.Country;
                xmlNodeInvoice.AppendChild(xmlNode);

                XmlNode xmlNodeHideMaterials = xmlDocument.CreateNode(XmlNodeType.Element, "HideMaterials", null);
                xmlNodeConfiguration.AppendChild(xmlNodeHideMaterials);
                foreach (string strMaterialName in HideMaterials)
                {
                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "HideMaterial", null);
                    xmlNode.InnerText = strMaterialName;
                    xmlNodeHideMaterials.AppendChild(xmlNode);
                }

                XmlNode xmlNodeHideIndications = xmlDocument.CreateNode(XmlNodeType.Element, "HideIndications", null);
                xmlNodeConfiguration.AppendChild(xmlNodeHideIndications);
                foreach (string strIndication in HideIndications)
                {
                    xmlNode = xmlDocument.CreateNode(XmlNodeType.Element, "HideIndication", null);
                    xmlNode.InnerText = strIndication;
                    xmlNodeHideIndications.AppendChild(xmlNode);
                }

                string strDataPath = ConfigPath;

                // CreateDirectory also creates any missing parent folders, so the first save on a
                // new machine succeeds.
                if (!Directory.Exists(strDataPath))
                    Directory.CreateDirectory(strDataPath);

                string strFilename = strDataPath + @"\Configuration.xml";

                // Saved beside the old file first, so a failed save leaves the old settings.
                xmlDocument.Save(strFilename + ".tmp");

                // File.Move fails when the target already exists, so the old file is deleted just
                // before the rename; between these two steps only the .tmp file holds the
                // settings.
                if (File.Exists(strFilename) == true)
                    File.Delete(strFilename);

                File.Move(strFilename + ".tmp", strFilename);

                // Access-rule errors have their own catch, so a file that saved but could not get
                // the new rule is kept and only the error is logged.
                try
                {
                    FileInfo fileInfo = new FileInfo(strFilename);
                    // The rule is added to the file's existing access list rather than replacing
                    // it.
                    FileSecurity fileSecurity = fileInfo.GetAccessControl();
                    // The world SID is translated to its local account name, and that group, which
                    // covers every user, gets full control of the file, so all accounts on the
                    // machine can read and rewrite the shared settings.
                    SecurityIdentifier everyoneSID = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                    NTAccount everyoneAccount = (NTAccount)everyoneSID.Translate(typeof(NTAccount));
                    FileSystemAccessRule rule = new FileSystemAccessRule(
                        everyoneAccount,
                        FileSystemRights.FullControl,
                        AccessControlType.Allow);

                    fileSecurity.AddAccessRule(rule);
                    fileInfo.SetAccessControl(fileSecurity);
                }
                catch (Exception ex)
                {
                    Program.ExceptionLogging(ex);
                }
            }
            catch (Exception ex)
            {
                Program.ExceptionLogging(ex);
            }
        }
    }
}
