/*
 * Builds a designer attribute table and reads an assembly's XML documentation file.
 * BuildAttributeTable calls the AddAttributes hook, then merges in a table from each
 * AttributeTableBuilder subclass in the executing assembly that can be created.
 * ProcessAssemblyDocumentation finds the .xml file beside the assembly. It resolves each type,
 * property or event entry to a public FrameworkElement subclass, flattens the summary text and
 * passes it to the overridable ProcessTypeOrProperty. It returns false and stores a message when
 * the path, the assembly name or the XML can't be got; a failing member entry is only traced.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

using Microsoft.Windows.Design.Metadata;

namespace Renvaren.Controls.Design
{
	public class MetadataBase
	{
		/// <summary>
		/// Holds ", " plus the assembly's full name, appended to doc class names so Type.GetType
		/// searches that assembly. It is kept between calls.
		/// </summary>
		private string AssemblyFullName;
		private string ErrorMessage;

		//here you can add MetadataTables
		protected virtual AttributeTable BuildAttributeTable()
		{
			AttributeTableBuilder builder = new AttributeTableBuilder();
			
			//In MetadataBase we just use reflexion to scan all public (sub)classes
			//of AttributeTableBuilder in THIS instance assembly, create tables using
			//constructor of the type and add the tables to builder
			AddDescriptions(builder);
			AddAttributes(builder);
			AddTables(builder);

			return builder.CreateTable();
		}

		private static void AddTables(AttributeTableBuilder builder)
		{
			Assembly assembly = Assembly.GetExecutingAssembly();

			foreach (Type type in assembly.GetTypes())
			{
				// IsSubclassOf excludes AttributeTableBuilder itself, so only derived types are
				// created.
				if (type.IsSubclassOf(typeof(AttributeTableBuilder)))
				{
					try
					{

						// Types that can't be created, such as abstract ones or those without a
						// public parameterless constructor, and tables whose CreateTable throws,
						// fall to the catch and are skipped.
						AttributeTableBuilder tableBuilder = (AttributeTableBuilder)Activator.CreateInstance(type);
						builder.AddTable(tableBuilder.CreateTable());
					}
					catch (Exception)
					{
						//Here the technique above is not 100% stable, eg in case of missing
						//assembly reference. In such case the Table building thows exception
						//and we just ignore this type.
					}
				}
			}
		}
		
		private void AddDescriptions(AttributeTableBuilder builder)
		{
		}

		/// <summary>
		/// Hook for subclasses, run before the scanned tables are merged; it does nothing here.
		/// </summary>
		protected virtual void AddAttributes(AttributeTableBuilder builder)
		{
		}

		/// <summary>
		/// Called for each resolved member with a non-empty flattened summary; propertyName is null
		/// for a type entry.
		/// </summary>
		protected virtual void ProcessTypeOrProperty(Type type, string propertyName, string description, object userData)
		{
		}

		public bool ProcessAssemblyDocumentation(Assembly assembly, object userData)
		{
			return _ProcessAssemblyDocumentation(assembly, userData);
		}

		private bool _ProcessAssemblyDocumentation(Assembly assembly, object userData)
		{
			string xmlFilePath = null;
			try 
			{
				// Only the last extension is replaced, e.g. a\Some.Lib.dll gives a\Some.Lib.xml.
				string uri = new Uri(assembly.CodeBase).LocalPath;
				int ix = uri.LastIndexOf('.');
				xmlFilePath = uri.Substring(0, ix) + ".xml";
				Trace.Write("XmlFilePath=");
				Trace.WriteLine(xmlFilePath);
			}
			catch(System.Exception ex)
			{
				Trace.WriteLine(ex.ToString());
				ErrorMessage = "Can't get assembly file path";
				return false;
			}

			try
			{
				AssemblyName assemblyName = assembly.GetName();
				if (assemblyName != null && assemblyName.FullName != null)
				{
					// The leading comma turns "Ns.Type" plus this into an assembly-qualified name.
					AssemblyFullName = ", " + assemblyName.FullName;
					Trace.Write("AssemblyFullName=");
					Trace.WriteLine(AssemblyFullName);
				}
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}

			// Because the field survives between calls, a value from an earlier call still passes
			// this check if GetName fails now.
			if (string.IsNullOrEmpty(AssemblyFullName))
			{
				ErrorMessage = "Assembly.GetName failed";
				return false;
			}

			XDocument xml = null;
			try
			{
				xml = XDocument.Load(xmlFilePath);
			}
			catch (System.Exception ex)
			{
				Trace.WriteLine(ex.ToString());
			}
			if (xml == null)
			{
				ErrorMessage = "Failed to load Xml documentation";
				return false;
			}

			Trace.WriteLine("\nXmlOpened");
			// Each member's name attribute looks like "T:Ns.Type" or "P:Ns.Type.Prop".
			foreach (XElement member in xml.Descendants("member"))
			{
				try
				{
					string name = (string)member.Attribute("name");
					Type type = null;
					string propertyName = null;

					if (ParseNameAttribute(name, out type, out propertyName))
					{
						// A member without a summary gives null here, so Trim throws and the catch
						// below traces and skips it.
						string description = ParseDescription(member);
						description = description.Trim();
						// Collapses every whitespace run to one space, e.g. "Gets\n   the value"
						// becomes "Gets the value".
						description = string.Join(" ", description.Split(new char[] { ' ', '\t', '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries));
						if (!string.IsNullOrEmpty(description))
						{
							ProcessTypeOrProperty(type, propertyName, description, userData);
						}
					}
				}
				catch (System.Exception ex)
				{
					// Tracing is guarded so one bad entry can't stop the loop.
					try
					{
						Trace.WriteLine("\n**************** Can't analyze ****************");
						Trace.WriteLine(member.ToString(SaveOptions.DisableFormatting));
						Trace.WriteLine(ex.ToString());
						Trace.WriteLine("***********************************************\n");
					}
					catch { }
				}
			}
			return true;
		}

		/// <summary>
		/// Joins the text nodes under the first summary. For each empty inline element, such as a
		/// see cref tag, it appends only the last segment of the quoted reference.
		/// </summary>
		private string ParseDescription(XElement member)
		{
			string description = null;
			XElement summary = member.Descendants("summary").FirstOrDefault();
			if (summary != null)
			{
				IEnumerable<XNode> nodes = summary.DescendantNodes();
				if (nodes != null)
				{
					foreach (XNode node in nodes)
					{
						if (node.NodeType == System.Xml.XmlNodeType.Text)
						{
							description += node.ToString();
						}
						else
						{
							if (node is XElement)
							{
                                string nodeText = ((XElement)node).Value;
								// Elements with content are skipped, because DescendantNodes also
								// yields their inner text nodes, which the Text branch adds.
								if (nodeText.Length > 0)
									continue;
							}
							//It is element with the inline-tag
							string text = node.ToString();
							// For an element whose cref is "P:Ns.Type.Prop", the text between the
							// last two quotes is "P:Ns.Type.Prop" and the part after the last '.'
							// is "Prop". A reference without '.', such as "T:Foo", is cut after
							// ':' to give "Foo".
							int ix = text.LastIndexOf('"');
							if (ix > 0)
							{
								text = text.Substring(0, ix);
								ix = text.LastIndexOf('"');
								if (ix > 0)
								{
									text = text.Substring(ix + 1);
									ix = text.LastIndexOf('.');
									if (ix >= 0)
									{
										text = text.Substring(ix + 1);
									}
									else
									{
										ix = text.LastIndexOf(':');
										if (ix >= 0)
										{
											text = text.Substring(ix + 1);
										}
									}
									description += text;
								}
							}
						}
					}
				}
			}
			return description;
		}

		/// <summary>
		/// Accepts only T:, P: and E: entries, in any case, whose class resolves to a public class
		/// derived from FrameworkElement.
		/// </summary>
		private bool ParseNameAttribute(string name, out Type type, out string propertyName)
		{
			propertyName = null;
			type = null;

			try
			{
				bool isType = name.StartsWith("T:", StringComparison.OrdinalIgnoreCase);
				bool isProperty = false;
				bool isEvent = false;

				if (!isType)
				{
					isProperty = name.StartsWith("P:", StringComparison.OrdinalIgnoreCase);
					if (!isProperty)
					{
						isEvent = name.StartsWith("E:", StringComparison.OrdinalIgnoreCase);
					}
				}

				if (isType || isProperty || isEvent)
				{
					int ix = name.Length;
					string className;
					if (isType)
					{
						className = name.Substring(2);
					}
					else
					{
						// "P:Ns.Button.Text" gives class "Ns.Button"; ix stays at the last dot, so
						// the member name taken later is "Text".
						ix = name.LastIndexOf('.');
						className = name.Substring(2, ix - 2);
					}
					className += this.AssemblyFullName;

					Type t = Type.GetType(className);
					if (t != null && t.IsPublic && t.IsClass && t.IsSubclassOf(typeof(FrameworkElement)))
					{
						if (isType)
						{
							type = t;
						}
						else if (isProperty)
						{
							string prop = name.Substring(ix + 1);
							PropertyInfo prop_info = t.GetProperty(prop);
							if (prop_info != null)
							{
								// A property is taken if it has a public setter. Failing that, it
								// is taken only if its public getter returns an IEnumerable other
								// than string.
								MethodInfo prop_method = prop_info.GetSetMethod();
								if (prop_method != null && prop_method.IsPublic)
								{
									//Public Set
									type = t;
									propertyName = prop;
								}
								else
								{
									prop_method = prop_info.GetGetMethod();
									if (prop_method != null && prop_method.IsPublic)
									{
										//Accept only properties that return collections
										Type returnTye = prop_method.ReturnType;
										if (typeof(System.Collections.IEnumerable).IsAssignableFrom(returnTye)
											&& !typeof(string).IsAssignableFrom(returnTye))
										{
											type = t;
											propertyName = prop;
										}
									}
								}
							}
						}
						else if (isEvent)
						{
							string prop = name.Substring(ix + 1);
							EventInfo evntInfo = t.GetEvent(prop);
							if (evntInfo != null)
							{
								type = t;
								propertyName = prop;
							}
						}
					}
				}

				// propertyName stays null for a type entry.
				return type != null;
			}
			catch
			{
				// Any exception, for example from a name without a dot, counts as no match.
				return false;
			}
		}
	}
}
