/*
 * Represents a business item built on a BusinessObject definition. It holds a header of named
 * properties, user fields, child items, license plates and a workflow ID. Constructors build it
 * empty, from a BusinessObject's header definitions, or from another item. Clone gives a copy
 * whose business object and children are cloned and whose header and user fields point back to the
 * copy as owner.
 */
using System;
using System.Collections.Generic;

using CylaLia.WebAPI.Model.BO;


namespace CylaLia.WebAPI.Model.BusinessItem
{
	public class BusinessItem:CylaLia.WebAPI.Model.BusinessItem.Base.BusinessItemBase
	{
		/// <summary>
		/// Guards the lazy creation of the license plate list.
		/// </summary>
		private object _lock = new object();

		public BusinessItem() : base()
		{
			this.BusinessObject = new CylaLia.WebAPI.Model.BO.BusinessObject();
			this.Childs = new SubBusinessItems();
			this.Header.Owner = this;
			this.UserFields.Owner = this;
            WorkflowID = "";
		}
		/// <summary>
		/// Each header definition of the business object becomes a BusinessProperty with its data
		/// type, name and required flag, and with its default value as the starting value.
		/// </summary>
		public BusinessItem(BusinessObject bo) : base()
		{
            _lock = new object();
            this.BusinessObject = bo;
			this.Header.Owner = this;
            WorkflowID = "";
			foreach(PropertyInfo p in bo.Header)
			{
				this.Header.Add(new BusinessProperty() { DataType = p.DataType, Name = p.Name, Value = p.DefaultValue, Required = p.Required });
			}
			this.Childs = new SubBusinessItems();
		}
		/// <summary>
		/// The source's BusinessObject and UserFields references are shared. Header, Childs and
		/// LicensePlates get the source's entries added to this item's own collections.
		/// </summary>
		public BusinessItem(BusinessItem bi) : base()
		{
			this.BusinessObject = bi.BusinessObject;
			this.Header.Owner = this;
			this.Header.AddRange(bi.Header);
            WorkflowID = "";
			this.Childs = new SubBusinessItems();
			this.Childs.AddRange(bi.Childs);
		    this.UserFields = bi.UserFields;
		    this.LicensePlates.AddRange(bi.LicensePlates);
		}

		private string _workflowID;
		public string WorkflowID { get { return _workflowID; } set { this._workflowID = value; }}

		private BusinessObject _businessObject;
		public BusinessObject BusinessObject {get {return this._businessObject; } set { this._businessObject = value; }}

		private SubBusinessItems _childs;
		public SubBusinessItems Childs { get { return _childs; } set { this._childs = value;} }

        private List<LicensePlate> _licensePlates;
        public List<LicensePlate> LicensePlates
        {
            get
            {
                // Created on first read, so callers never get null here.
                if (_licensePlates == null) lock (_lock) _licensePlates = new List<LicensePlate>();
                return _licensePlates;
            }
        }

		public bool ValidateHeader()
		{
			return true;
		}

        /// <summary>
        /// Only header fields named in the list are checked, and names missing from the header are
        /// ignored. An empty list yields true. Checking stops at the first invalid value: with A
        /// valid and B invalid, the result is false.
        /// </summary>
        public bool CheckFieldsAreFilled(List<string> fieldsToCheck)
        {
            bool isOk = true;
            for (int i = 0; i < Header.Count; i++)
            {
                if (fieldsToCheck.Contains(Header[i].Name))
                {
                    isOk = Header[i].IsValidValue();
                    if (!isOk) break;
                }
            }
            return isOk;
        }

        /// <summary>
        /// Reads and writes header values by property name, so item["X"] is the same as
        /// Header["X"].
        /// </summary>
        public object this[string key]
        {
            get
            {
                return Header[key];
            }
            set
            {
                Header[key] = value;
            }
        }

        public override object Clone()
        {
            var bi = base.Clone() as BusinessItem;
            // The copy gets its own clones of the business object and child items instead of the
            // source's references.
            if (this.BusinessObject != null) bi.BusinessObject = this.BusinessObject.Clone() as BusinessObject;
            if (this.Childs != null) bi.Childs = this.Childs.Clone() as SubBusinessItems;
            if (bi != null)
            {
                // Re-points the owners so the clone's header and user fields refer to the clone
                // rather than the source item.
                bi.Header.Owner = bi;
                bi.UserFields.Owner = bi;
            }
            return bi;
        }
    }
}
