/*
 * Describes one lab entry: company, password, a TORDATRA value and two flags. Configuration keeps
 * these in its lab list, sets Selected and Default exclusively by index, and saves all five fields
 * to XML.
 */
namespace com.TORDATRA.CyroLio
{
    public class Lab
    {
        string strCompany;
        string strPassword;
        string strTORDATRA;
        bool bSelectedLab;
        bool bDefaultLab;

        public Lab()
        {
            strCompany = "";
            strPassword = "";
            strTORDATRA = "";
            bSelectedLab = false;
            bDefaultLab = false;
        }

        /// <summary>
        /// Selected is not a parameter and starts false; Configuration.AddLab sets it for the first
        /// lab added to an empty list.
        /// </summary>
        public Lab(string strCompanyIn, string strPasswortIn, string strTORDATRAIn, bool bDefaultLabIn)
        {
            strCompany = strCompanyIn;
            strPassword = strPasswortIn;
            strTORDATRA = strTORDATRAIn;
            bDefaultLab = bDefaultLabIn;
        }

        public bool Default
        {
            set
            {
                bDefaultLab = value;
            }
            get
            {
                return bDefaultLab;
            }
        }

        public bool Selected
        {
            set
            {
                bSelectedLab = value;
            }
            get
            {
                return bSelectedLab;
            }
        }

        public string Company
        {
            set
            {
                strCompany = value;
            }

            get
            {
                return strCompany;
            }
        }

        public string Password
        {
            set
            {
                strPassword = value;
            }
            get
            {
                return strPassword;
            }
        }

        public string TORDATRA
        {
            set
            {
                strTORDATRA = value;
            }
            get
            {
                return strTORDATRA;
            }
        }
    }
}
