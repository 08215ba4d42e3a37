/*
 * Address is a plain address record. ToString joins its non-empty parts into a single
 * comma-separated line in the order street, number, city, region, country. ToUrl escapes that line
 * for use in a service request URL, with a Google-specific rule for spaces. CountryCode and
 * PostalCode are stored but appear in neither output.
 */
using System;
using Renvaren.Location.Services;

namespace Renvaren.Location
{
    public class Address
    {
        public string StreetNumber
        {
            get;
            set;
        }

        public string Street
        {
            get;
            set;
        }

        public string City
        {
            get;
            set;
        }

        public string Region
        {
            get;
            set;
        }

        public string Country
        {
            get;
            set;
        }

        public string CountryCode
        {
            get;
            set;
        }

        public string PostalCode
        {
            get;
            set;
        }

        public Address()
        {

        }

        /// <summary>
        /// Region, CountryCode and PostalCode are set to null here, the same as their default
        /// values.
        /// </summary>
        public Address(string country, string city, string street, string streetNum)
        {
            Country = country;
            City = city;
            Street = street;
            StreetNumber = streetNum;
            Region = null;
            CountryCode = null;
            PostalCode = null;
        }

        internal string ToUrl(eServiceProvider Provider)
        {
            string address = ToString();
            // An address with no parts gives an empty string, which is returned without escaping.
            if (string.IsNullOrEmpty(address))
            {
                return address;
            }
            if (Provider == eServiceProvider.Google)
            {
                // For Google, "Main St" becomes "Main+St" before escaping; for other providers
                // EscapeUriString turns the space into %20.
                address = address.Replace(' ', '+');
            }
            return Uri.EscapeUriString(address);
        }

        public override string ToString()
        {
            string adr = "";
            if (!string.IsNullOrEmpty(Street))
            {
                // StreetNumber is appended only when Street is present and is not trimmed. For
                // example, Street " Main St ", StreetNumber "5", City "Paris" and Country "France"
                // give "Main St 5,Paris,France", with no space after the commas.
                adr += Street.Trim();
                if (!string.IsNullOrEmpty(StreetNumber))
                {
                    adr += " " + StreetNumber;
                }
                adr += ",";
            }
            if (!string.IsNullOrEmpty(City))
            {
                adr += City.Trim() + ",";
            }
            if (!string.IsNullOrEmpty(Region))
            {
                adr += Region.Trim() + ",";
            }
            if (!string.IsNullOrEmpty(Country))
            {
                // Country gets no trailing comma, but if Country is empty the comma left by the
                // last earlier part remains, as in "Main St 5,Paris,".
                adr += Country.Trim();
            }
            return adr;
        }
    }
}
