namespace Renvaren.Controls.CommonControls.Design
{
	using System;
    using System.ComponentModel;
	
	/// <summary>
	/// Site given to an image list that has none, so that it can be named during serialization.
	/// </summary>	
	internal class RTImageListSite : ISite
	{
		private IComponent m_Component;
		private string m_Name;

        /// <summary>
        /// The name given here is what the serializer writes as the image list's Name attribute.
        /// </summary>
        public RTImageListSite(IComponent c, string n)
        {
            m_Component = c;
            m_Name = n;
        }

		#region ISite Members

		public virtual IComponent Component
		{
			get { return m_Component; }			
		}

		public virtual IContainer Container
		{
			// No container: the site exists only to carry a name, so nothing can be looked up
			// through it.
			get { return null; }			
		}

		public virtual bool DesignMode
		{
			get { return false; }
		}

		public virtual string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}

		#endregion		

		#region IServiceProvider Members

		public virtual object GetService(Type serviceType)
		{			
			// Returns no services, so code asking this site for designer services gets null.
			return null;
		}

		#endregion
	}
}
