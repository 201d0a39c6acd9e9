/*
 * Holds one postal address as six free-form strings behind plain get/set properties, with no
 * validation. Configuration keeps one address for delivery and one for invoicing. It replaces the
 * whole object whenever an address is set or read back from XML, where the six parts appear as
 * elements of the same names.
 */
namespace com.TORDATRA.CyroLio
{
    public class Address
    {
        string strStreet;
        string strNumber;
        string strZip;
        string strCity;
        string strState;
        string strCountry;

        /// <summary>
        /// Starts every part as an empty string rather than null, so an address that was never
        /// entered still saves as six empty elements and compares as empty text.
        /// </summary>
        public Address()
        {
            strStreet = "";
            strNumber = "";
            strZip = "";
            strCity = "";
            strState = "";
            strCountry = "";
        }

        /// <summary>
        /// Stores the arguments exactly as given; untrimmed or null text passes through unchanged.
        /// </summary>
        public Address(string strStreetIn, string strNumberIn, string strZipIn, string strCityIn, string strStateIn, string strCountryIn)
        {
            strStreet = strStreetIn;
            strNumber = strNumberIn;
            strZip = strZipIn;
            strCity = strCityIn;
            strState = strStateIn;
            strCountry = strCountryIn;
        }

        public string Street
        {
            set
            {
                strStreet = value;
            }
            get
            {
                return strStreet;
            }
        }

        public string Number
        {
            set
            {
                strNumber = value;
            }
            get
            {
                return strNumber;
            }
        }

        public string Zip
        {
            set
            {
                strZip = value;
            }
            get
            {
                return strZip;
            }
        }

        public string City
        {
            set
            {
                strCity = value;
            }
            get
            {
                return strCity;
            }
        }

        public string State
        {
            set
            {
                strState = value;
            }
            get
            {
                return strState;
            }
        }

        public string Country
        {
            set
            {
                strCountry = value;
            }
            get
            {
                return strCountry;
            }
        }
    }
}
