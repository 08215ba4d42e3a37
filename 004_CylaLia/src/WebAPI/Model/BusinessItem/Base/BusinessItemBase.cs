/*
 * A base class for business items that holds two property sets, a header and user fields. The
 * constructor creates both sets empty. Clone returns a copy that gets its own cloned sets instead
 * of sharing them.
 */
using System;
using System.Xml.Serialization;

namespace CylaLia.WebAPI.Model.BusinessItem.Base
{
    public class BusinessItemBase : ICloneable
    {
        public BusinessItemBase()
        {
            Header = new BusinessProperties();
            UserFields = new BusinessProperties();
        }
        private BusinessProperties _header;
        private BusinessProperties _userFields;

        public BusinessProperties Header
        {
            get { return _header; }
            set { _header = value; }
        }

        public BusinessProperties UserFields
        {
            get { return _userFields; }
            set { _userFields = value; }
        }
        public virtual object Clone()
        {
            // MemberwiseClone keeps the runtime type, so overrides in derived classes can start
            // from this copy. A set that is null in the source stays null in the copy.
            BusinessItemBase result = this.MemberwiseClone() as BusinessItemBase;
            if (Header != null) result.Header = Header.Clone() as BusinessProperties;
            if (UserFields != null) result.UserFields = UserFields.Clone() as BusinessProperties;
            return result;

        }
    }
}
