using System;

namespace Renvaren.Controls.AdvancedList
{
	/// <summary>
	/// Collection for <see cref="RowTemplate"/>.
	/// </summary>
	public class TemplateSet : System.Collections.CollectionBase
	{
		/// <summary>
		/// Creates collection od Row Templates.
		/// </summary>
		public TemplateSet()
		{
		}

		/// <summary>
		/// Adds a row template to this collection.
		/// </summary>
		/// <param name="value">Row template</param>
		/// <returns>Index where the item wa added to</returns>
		public int Add(RowTemplate value)
		{
			// Duplicates and null are accepted.
			return base.List.Add(value);
		}

		/// <summary>
		/// Gets index of a given row template.
		/// </summary>
		/// <param name="value">Row template</param>
		/// <returns>Index of the template or -1 if template was not found</returns>
		public int IndexOf(RowTemplate value)
		{
			return base.List.IndexOf(value);
		}

		/// <summary>
		/// Insterts a row template at a given index.
		/// </summary>
		/// <param name="index">Index to add the item at</param>
		/// <param name="value">Row template</param>
		public void Insert(int index, RowTemplate value)
		{
			base.List.Insert(index, value);
		}

		/// <summary>
		/// Removes given row template.
		/// </summary>
		/// <param name="value">Row template</param>
		public void Remove(RowTemplate value)
		{
			base.List.Remove(value);
		}

		/// <summary>
		/// Checks whether collection contains a given item.
		/// </summary>
		/// <param name="value">Row template</param>
		/// <returns>True if template is contained in this collection, false otherwise</returns>
		public bool Contains(RowTemplate value)
		{
			return base.List.Contains(value);
		}

		/// <summary>
		/// Creates a copy of this collection.
		/// </summary>
		/// <returns>A copy of this collection</returns>
		public virtual TemplateSet Clone()
		{
			// Shallow copy: both sets hold the same RowTemplate instances, so changing a template
			// in the copy changes it in the original.
			TemplateSet copy = new TemplateSet();
            foreach (RowTemplate item in base.List)
				copy.Add(item);
			return copy;
		}

		/// <summary>
		/// Gets or sets RowTemplate with a given index in this collection.
		/// </summary>
		public RowTemplate this[int index]
		{
			get
			{
				// An index out of range returns null instead of throwing; the setter still throws.
				if (index >= 0 && index < base.Count)
					return (RowTemplate)base.List[index];
				else
					return null;
			}
			set
			{
				base.List[index] = value;
			}
		}

		/// <summary>
		/// Gets or sets RowTemplate with a given name in this collection.
		/// </summary>
		public RowTemplate this[string name]
		{
			get
			{
                foreach (RowTemplate item in base.List)
				{
					// Throws if a template's Name is null; the first match wins. Setting a name
					// that is not present does nothing.
					if (item.Name.Equals(name))
						return item;
				}
				return null;
			}
			set
			{
				var l = base.List;
				int cnt = l.Count;
				for (int i = 0; i < cnt; i++)
				{
					RowTemplate item = (RowTemplate)l[i];
					if (item.Name.Equals(name))
					{
						l[i] = value;
						return;
					}
				}		
			}
		}
	}
}
