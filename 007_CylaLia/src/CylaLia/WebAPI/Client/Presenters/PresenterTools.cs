/*
 * Resolves the dotted reference strings in an action's parameters into concrete values just before
 * the action runs. ProcessActionParameters is the entry point. It first rewrites each value with
 * ProcessParameterSpecialString, which replaces a [{Parent}] or Root qualifier with a workflow
 * Uid. It then splits the value on dots and hands it to GetParameterValue, which reads workflow
 * data, header fields, list rows, control properties, settings or the workflow stack. When an
 * action has two or more content or jsonContent parameters, the resolved workflow objects and a
 * BusinessItem built from the jsonContent parameters are packed into one serialized content
 * parameter. All lookups go through the WorkflowsService and the items registered in
 * OpenNETCF.IoC's RootWorkItem.
 */
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.BusinessItem.Base;
using CylaLia.WebAPI.Model.Placeholders;
using CylaLia.WebAPI.Model.UI.AppDescription;
using NewWebAPIClients.Actions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace CylaLia.WebAPI.Client.Presenters
{
	using PropertyDataType = CylaLia.WebAPI.Model.BusinessItem.BusinessProperty.PropertyDataType;

	/// <summary>
	/// Holds only static helpers; everything they read comes from the IoC root work item and the
	/// current WorkflowsService.
	/// </summary>
	public class PresenterTools
	{
		/// <summary>
		/// Rewrites a.Parameters in place. sender is passed through to GetParameterValue so that
		/// child.items can read the selected row of the list that raised the action. Values with no
		/// dot are left as written.
		/// </summary>
		public static void ProcessActionParameters(object sender, ActionDescription a)
		{
			// The main menu's buttons come here before any workflow has registered the service.
			WorkflowsService workflowsService = OpenNETCF.IoC.RootWorkItem.Services.GetOrAdd<WorkflowsService>();
			
			if (a.Parameters != null)
			{
				// Two or more parameters typed content or jsonContent (any case) switch to packing
				// mode; with one or none, the else branch resolves each value on its own. Example:
				// one content plus one jsonContent parameter counts 2, so they are packed.
				if (a.Parameters.Count(pr => { return !string.IsNullOrEmpty(pr.Type) && ((pr.Type.Equals("content", StringComparison.OrdinalIgnoreCase) || pr.Type.Equals("jsonContent", StringComparison.OrdinalIgnoreCase))); }) > 1)
				{
					// Collects the objects named by workflow….object parameters, plus the
					// jsonContent item built below; it is serialized into the single content
					// parameter at the end.
					BusinessItemPlaceholder businessItemPlaceholder = new BusinessItemPlaceholder();
					foreach (ActionParameter p in a.Parameters)
					{
						// The qualifier is resolved before splitting, so
						// workflow:[{Parent}].object reaches the lookup below as
						// workflow:<uid>.object and is found by Uid in RootWorkItem.Items.
						p.Value = PresenterTools.ProcessParameterSpecialString(p.Value);
						string[] tmp = p.Value.Split(new char[] { '.' });
						if (tmp.Length > 1)
						{
							// In packing mode a workflow reference only contributes when its
							// second segment is object; other workflow fields such as uid keep
							// their text here, unlike in GetParameterValue.
							if (workflowsService.Workflow != null && tmp[0].ToLower(CultureInfo.InvariantCulture).StartsWith("workflow"))
							{
								BusinessItem c = workflowsService.Workflow.DataBinding.Object;
								// A colon qualifier selects another workflow: Root walks the
								// stack, Parent uses the ParentWorkflowID header or else the stack
								// entry one below the current position, and anything else is a
								// lowercased key into RootWorkItem.Items.
								if (tmp[0].Contains(":"))
								{
									string[] uid = tmp[0].Split(new char[] { ':' });
									CylaLia.WebAPI.Model.UI.Workflows.Workflow actualWorkflow = null;
									if (uid[1].Trim(new char[] { '[', ']', '{', '}' }).Equals("Root", StringComparison.OrdinalIgnoreCase))
									{
										actualWorkflow = GetRootWorkflow(workflowsService, 0);
									}
									else if (uid[1].Trim(new char[] { '[', ']', '{', '}' }).Equals("Parent", StringComparison.OrdinalIgnoreCase))
									{
										if (workflowsService.Workflow.DataBinding.Object.Header.Count(pr => { return pr.Name.Equals("ParentWorkflowID", StringComparison.OrdinalIgnoreCase); }) > 0)
										{
											string k = workflowsService.Workflow.DataBinding.Object.Header.GetValue<string>("ParentWorkflowID");
											actualWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(k.ToLower(CultureInfo.InvariantCulture));
										}
										else
										{
											actualWorkflow = workflowsService.Stack.ElementAtOrDefault(workflowsService.Stack.CurrentPosition - 1);
										}
									}
									else
									{
										actualWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(uid[1].ToLower(CultureInfo.InvariantCulture));
									}
									c = actualWorkflow.DataBinding.Object;
								}
								if (tmp[1].ToLower(CultureInfo.InvariantCulture) == "object")
								{
									// The object is stored in the placeholder rather than in
									// p.Value; a parameter of type content is dropped from the
									// list below.
									businessItemPlaceholder.BusinessItems.Add(c);
								}
							}
							else if (workflowsService.Workflow != null && tmp[0].ToLower(CultureInfo.InvariantCulture) == "header")
							{
								ActionParameter ap = p;
								// A missing header field gives an empty value, as the
								// FirstOrDefault lookup in GetParameterValue does.
								BusinessProperty hp = workflowsService.Workflow.DataBinding.Object.Header.FirstOrDefault(pi => { return pi.Name.ToLower(CultureInfo.InvariantCulture) == tmp[1].ToLower(CultureInfo.InvariantCulture); });
								ap.Value = (hp != null && hp.Value != null) ? hp.Value.ToString() : "";
							}
							else
							{
								// The remaining prefixes (child, control, settings, sequence) go
								// through the shared resolver.
								GetParameterValue(sender, p, tmp);
							}
						}
					}

					// A copy lets the parameters be filtered and extended before the array is
					// replaced.
					List<ActionParameter> tmpList = new List<ActionParameter>(a.Parameters);
					// Every content parameter is removed because its data now lives in the
					// placeholder; jsonContent parameters stay in the list with their resolved
					// values.
					tmpList.RemoveAll(aa => { return string.Equals(aa.Type, "content", StringComparison.OrdinalIgnoreCase); });

					if (a.Parameters.Select(w => { return w.Type; }).Any(k => { return string.Equals(k, "jsonContent", StringComparison.OrdinalIgnoreCase); }))
					{
						BusinessItem bi = new BusinessItem();
						a.Parameters.Where(k => { return string.Equals(k.Type, "jsonContent", StringComparison.OrdinalIgnoreCase); }).ToList().ForEach(v =>
						{
							// Each jsonContent parameter becomes one header property: an explicit
							// OutputType wins, otherwise the type is guessed from the text.
							// Example: Value "42" with no OutputType gives Int and stores the int
							// 42.
							PropertyDataType pdt = !string.IsNullOrEmpty(v.OutputType) ?
							GetDataTypeByOutputType(v.OutputType)
							: GetDataTypeByStringValue(v.Value);
							bi.Header.Add(new BusinessProperty() { Name = v.Name, Value = ConvertStringValue(v.Value, pdt), DataType = pdt });
						});
						businessItemPlaceholder.BusinessItems.Add(bi);
					}

					// The placeholder becomes the one content parameter, appended after all kept
					// parameters.
					tmpList.Add(new ActionParameter()
					{
						Name = "terefere",
						Type = "content",
						Value = JsonConvert.SerializeObject(businessItemPlaceholder)
					});

					a.Parameters = tmpList.ToArray();
				}
				else
				{
					// Fewer than two content parameters: each value is resolved in place and keeps
					// its Type.
					foreach (ActionParameter p in a.Parameters)
					{
						p.Value = ProcessParameterSpecialString(p.Value);
						string[] tmp = p.Value.Split(new char[] { '.' });
						if (tmp.Length > 1)
						{
							GetParameterValue(sender, p, tmp);
						}
					}
				}
			}
		}

		/// <summary>
		/// Int values are converted with ToInt32, the same range GetDataTypeByStringValue uses
		/// when it picks Int.
		/// </summary>
		private static object ConvertStringValue(string value, PropertyDataType propertyDataType)
		{
			// Unknown returns the raw string. Date and Double parse with the current culture, and
			// text that does not parse throws a FormatException, e.g. OutputType int with the
			// value "abc".
			switch (propertyDataType)
			{
				case PropertyDataType.Boolean:
					return Convert.ToBoolean(value);
				case PropertyDataType.Date:
					return Convert.ToDateTime(value);
				case PropertyDataType.Double:
					return Convert.ToDouble(value);
				case PropertyDataType.Int:
					return Convert.ToInt32(value);
				case PropertyDataType.String:
					return Convert.ToString(value);
				default:
					return value;
			}
		}

		/// <summary>
		/// Tries Int, Date, Double and Boolean in that order, swallows each failed conversion and
		/// falls back to String. The nonzero checks keep "0" from becoming Int or Double, and only
		/// dates after the year 2000 count as Date. A null value passes each earlier step as zero
		/// or MinValue and ends as Boolean, because Convert.ToBoolean returns false for a null
		/// string.
		/// </summary>
		static PropertyDataType GetDataTypeByStringValue(string value)
		{
			try
			{
				Int32 iVal = Convert.ToInt32(value);
				if (iVal != 0)
				{
					return PropertyDataType.Int;
				}
			}
			catch (Exception ex) { }
			try
			{
				DateTime dVal = Convert.ToDateTime(value);
				if (dVal.Year > 2000)
				{
					return PropertyDataType.Date;
				}
			}
			catch (Exception ex) { }

			try
			{
				double fVal = Convert.ToDouble(value);
				if (fVal != 0)
				{
					return PropertyDataType.Double;
				}
			}
			catch (Exception ex) { }

			try
			{
				bool bVal = Convert.ToBoolean(value);
				return PropertyDataType.Boolean;
			}
			catch (Exception ex) { }


			return PropertyDataType.String;
		}
		/// <summary>
		/// Matches the trimmed, lowercased name. The boolean type is spelled "bool", and any other
		/// name gives Unknown, which ConvertStringValue passes through as text.
		/// </summary>
		static PropertyDataType GetDataTypeByOutputType(string outputType)
		{
			switch (outputType.Trim().ToLower())
			{
				case "int":
					return PropertyDataType.Int;
				case "string":
					return PropertyDataType.String;
				case "bool":
					return PropertyDataType.Boolean;
				case "date":
					return PropertyDataType.Date;
				case "double":
					return PropertyDataType.Double;
				default:
					return PropertyDataType.Unknown;
			}
		}

		/// <summary>
		/// tmp is the dotted value already split: tmp[0] picks the source and tmp[1] the field, and
		/// child.items and control also need tmp[2]. Callers only pass values with at least two
		/// segments. Several branches leave the reference text in p.Value when nothing is found: a
		/// missing workflow field, an unmatched list column or a null control property.
		/// </summary>
		public static void GetParameterValue(object sender, ActionParameter p, string[] tmp)
		{
			WorkflowsService workflowsService = OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>();
			// With no workflow running (the main menu), only settings. and sequence. name a value; the rest stay as written.
			if ((workflowsService == null || workflowsService.Workflow == null) && !tmp[0].Equals("settings", StringComparison.OrdinalIgnoreCase) && !tmp[0].Equals("sequence", StringComparison.OrdinalIgnoreCase))
				return;
			// StartsWith lets both plain workflow and workflow:<key> reach this branch.
			if (tmp[0].ToLower(CultureInfo.InvariantCulture).StartsWith("workflow"))
			{
				BusinessItem c = workflowsService.Workflow.DataBinding.Object;
				if (tmp[0].Contains(":"))
				{
					string[] uid = tmp[0].Split(new char[] { ':' });
					CylaLia.WebAPI.Model.UI.Workflows.Workflow actualWorkflow = null;
					if (uid[1].Trim(new char[] { '[', ']', '{', '}' }).Equals("Root", StringComparison.OrdinalIgnoreCase))
					{
						actualWorkflow = GetRootWorkflow(workflowsService, 0);
					}
					else if (uid[1].Trim(new char[] { '[', ']', '{', '}' }).Equals("Parent", StringComparison.OrdinalIgnoreCase))
					{
						// Parent here reads the WorkflowParentID header; ProcessActionParameters
						// reads ParentWorkflowID, and ProcessParameterSpecialString tries both.
						if (workflowsService.Workflow.DataBinding.Object.Header.Count(pr => { return pr.Name.Equals("WorkflowParentID", StringComparison.OrdinalIgnoreCase); }) > 0)
						{
							string k = workflowsService.Workflow.DataBinding.Object.Header.GetValue<string>("WorkflowParentID");
							actualWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(k.ToLower(CultureInfo.InvariantCulture));
						}
						else
						{
							actualWorkflow = workflowsService.Stack.ElementAtOrDefault(workflowsService.Stack.CurrentPosition - 1);
						}
					}
					else
					{
						actualWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(uid[1].ToLower(CultureInfo.InvariantCulture));
					}
					c = actualWorkflow.DataBinding.Object;
				}
				if (tmp[1].ToLower(CultureInfo.InvariantCulture) == "object")
				{
					p.Value = JsonConvert.SerializeObject(c);
				}
				else if (tmp[1].ToLower(CultureInfo.InvariantCulture) == "uid")
				{
					p.Value = c.WorkflowID;
				}
				else if (tmp[1].ToLower(CultureInfo.InvariantCulture) == "storageunits")
				{
					// Collects SUCode values from this object's plates and from every editSU
					// workflow on the stack. A plate without an SUFullyPicked header counts as
					// fully picked. Example: plate A (no flag) with child B flagged false gives
					// "A".
					List<LicensePlate> licensePlates = new List<LicensePlate>();
					licensePlates.AddRange(c.LicensePlates);
					IEnumerable<CylaLia.WebAPI.Model.UI.Workflows.Workflow> ws = workflowsService.Stack.Where(prp => { return prp.Name.Equals("editSU", StringComparison.OrdinalIgnoreCase); });
					foreach (var item in ws)
					{
						licensePlates.AddRange(item.DataBinding.Object.LicensePlates);
					}
					if (licensePlates.Count > 0)
					{
						List<string> _tmpList = new List<string>();
						List<LicensePlate> _tempQ = new List<LicensePlate>();
						foreach (var item in licensePlates)
						{
							bool isFully = item.Header.Exists(h => { return h.Name.Equals("SUFullyPicked", StringComparison.OrdinalIgnoreCase); }) ? item.Header.GetValue<bool>("SUFullyPicked") : true;
							if (isFully)
								_tmpList.Add(item.Header.GetValue<string>("SUCode"));
							foreach (var child in item.LicensePlates)
							{
								isFully = child.Header.Exists(h => { return h.Name.Equals("SUFullyPicked", StringComparison.OrdinalIgnoreCase); }) ? child.Header.GetValue<bool>("SUFullyPicked") : true;
								if (isFully)
									_tmpList.Add(child.Header.GetValue<string>("SUCode"));
								// Below each direct child the tree is walked breadth-first through
								// _tempQ. The queue ends empty, so it is reused by the next child.
								LicensePlate current = child;
								int queueCount = current.LicensePlates.Count;
								while (true)
								{
									if (queueCount > 0)
									{
										foreach (LicensePlate bChild in current.LicensePlates)
										{
											isFully = bChild.Header.Exists(h => { return h.Name.Equals("SUFUllyPicked", StringComparison.OrdinalIgnoreCase); }) ? bChild.Header.GetValue<bool>("SUFullyPicked") : true;
											if (isFully)
												_tmpList.Add(bChild.Header.GetValue<string>("SUCode"));
											_tempQ.Add(bChild);
											queueCount--;
										}
									}
									// Each dequeued plate adds its own children before the next
									// one is taken, so every descendant is visited once.
									if (_tempQ.Count == 0)
										break;
									current = _tempQ[0];
									_tempQ.Remove(current);
									queueCount = current.LicensePlates.Count;
								}
							}
						}
						// The order is each top-level plate, then each child's code followed by
						// its descendants level by level.
						p.Value = string.Join(",", _tmpList.ToArray());
					}
					else
					{
						p.Value = "";
					}
				}
				else
				{
					// Any other name reads a header field through the item's indexer, matched
					// without case; a missing field leaves p.Value unchanged.
					if (c.Header.Exists(k => { return k.Name.Equals(tmp[1], StringComparison.OrdinalIgnoreCase); }))
						p.Value = Convert.ToString(c[tmp[1]]);
				}
			}
			else if (tmp[0].ToLower(CultureInfo.InvariantCulture) == "header")
			{
				// Reads the current workflow's header; a missing field or a null value gives an
				// empty string.
				BusinessProperty bp = workflowsService.Workflow.DataBinding.Object.Header.FirstOrDefault(pi => { return pi.Name.ToLower(CultureInfo.InvariantCulture) == tmp[1].ToLower(CultureInfo.InvariantCulture); });
				object val = null;
				if (bp != null)
				{
					val = bp.Value;
				}
				if (val != null)
				{
					if (val is double)
					{
						// Doubles are written with a dot even under a comma-decimal culture, e.g.
						// 1,5 becomes "1.5".
						p.Value = val.ToString().Replace(',', '.');
					}
					else
					{
						p.Value = val.ToString();
					}
				}
				else
				{
					p.Value = "";
				}
			}
			else if (tmp[0].ToLower(CultureInfo.InvariantCulture) == "child")
			{
				// When the sender is a CTList, the field comes from its selected row; otherwise
				// the field from every selected row of the current list is joined with ";".
				if (tmp[1].ToLower(CultureInfo.InvariantCulture) == "items")
				{
					var cList = sender as Controls.CTList;
					if (cList != null)
					{
						if (cList.DataConnector is Datasources.LocalDataSource)
						{
							Datasources.LocalDataSource ds = cList.DataConnector as Datasources.LocalDataSource;

							// Local data sources hold typed values, so double and decimal are
							// formatted with the invariant culture to keep a dot separator.
							Type t = ds.DS.ElementAt(cList.SelectedRow.Index)[tmp[2]].GetType();
							if (t == typeof(double) || t == typeof(decimal))
							{
								p.Value = Convert.ToDouble(ds.DS.ElementAt(cList.SelectedRow.Index)[tmp[2]]).ToString(CultureInfo.InvariantCulture);
							}
							else
							{
								p.Value = ds.DS.ElementAt(cList.SelectedRow.Index)[tmp[2]].ToString();
							}

						}
						else
						{
							p.Value = cList.GetValue(tmp[2]);
						}
					}
					else
					{
						WorkflowsService serv = OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>();
						Controls.CTList dataListChild = serv.Presenter.GetCurrentCList();
						if (dataListChild != null && dataListChild.SelectedRows.Length > 0)
						{
							int fieldIndex = 0;
							bool found = false;
							// After a match fieldIndex is one past it, hence the decrement below.
							// Example: FieldNames [Code, Qty] with "qty" matches when fieldIndex
							// becomes 2 and is reset to 1.
							do
							{
								found = dataListChild.SelectedRows[0].FieldNames[fieldIndex++].Equals(tmp[2], StringComparison.OrdinalIgnoreCase);
							} while (!found && fieldIndex < dataListChild.SelectedRows[0].FieldCount);
							if (found)
							{
								fieldIndex -= 1;

								string val = String.Empty;
								for (int i = 0; i < dataListChild.SelectedRows.Length; i++)
								{
									// Example: two selected rows with Qty 3 and 5 give "3;5".
									val += dataListChild.SelectedRows[i].StringData[fieldIndex];
									if (i < dataListChild.SelectedRows.Length - 1)
										val += ";";
								}
								p.Value = val;
							}
						}
					}
				}
				else if (tmp[1].ToLower(CultureInfo.InvariantCulture) == "storageunits")
				{
					// Reads only the current object's top-level plates and their Code field,
					// whereas workflow.storageunits uses SUCode and walks the whole tree.
					BusinessItem c = workflowsService.Workflow.DataBinding.Object;
					if (c.LicensePlates.Count > 0)
					{
						p.Value = string.Join(",", c.LicensePlates.Select(su => { return su["Code"].ToString(); }).ToArray());
					}
					else
						p.Value = "";
				}
			}
			else if (tmp[0].ToLower(CultureInfo.InvariantCulture) == "control")
			{
				// control.<name>.<property> takes the first control on the current view whose name
				// matches without case, then reads the property by reflection, where the property
				// name is case-sensitive.
				WorkflowsService serv = OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>();
				OpenNETCF.IoC.UI.SmartPart view = serv.Presenter.GetCurrentView() as OpenNETCF.IoC.UI.SmartPart;

				int controlIndex = -1;
				for (int i = 0; i < view.Controls.Count; i++)
				{
					if (view.Controls[i].Name.Equals(tmp[1], StringComparison.OrdinalIgnoreCase))
					{
						controlIndex = i; break;
					}
				}
				System.Windows.Forms.Control selectedControl = view.Controls[controlIndex];
				Type type = selectedControl.GetType();
				PropertyInfo prop = type.GetProperty(tmp[2]);
				object val = prop.GetValue(selectedControl, null);
				if (val != null)
				{
					p.Value = val.ToString();
				}
			}
			else if (tmp[0].Equals("settings", StringComparison.OrdinalIgnoreCase))
			{
				// settings.<key> works without a running workflow, as the check at the top allows.
				Tools.Config.ConfigReader configReader = new Tools.Config.ConfigReader();
				p.Value = configReader.ReadValue(tmp[1]);
			}
			else if (tmp[0].Equals("sequence", StringComparison.OrdinalIgnoreCase) && tmp[1].Equals("uid", StringComparison.OrdinalIgnoreCase))
			{
				// Joins the Uid of every workflow on the stack with commas, in the order the stack
				// enumerates them.
				p.Value = string.Join(",", workflowsService.Stack.Select(w => { return w.Uid; }).ToArray());
			}


		}

		/// <summary>
		/// Rewrites only the part before the first dot, and only when it holds a colon and a
		/// workflow is running. [{Parent}] must match exactly, ignoring case, and resolves through
		/// ParentWorkflowID, then WorkflowParentID, then the stack entry below the current one.
		/// Root resolves through GetRootWorkflow. Example: "workflow:[{Parent}].object" becomes
		/// "workflow:&lt;Uid&gt;.object". Other qualifiers and targets that resolve to null are
		/// left unchanged.
		/// </summary>
		public static string ProcessParameterSpecialString(string value)
		{
			string[] tmp = value.Split(new char[] { '.' });
			if (tmp.Length > 1)
			{
				if (tmp[0].Contains(":") && OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>().Workflow != null)
				{
					WorkflowsService workflowsService = OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>();
					string[] uid = tmp[0].Split(new char[] { ':' });
					CylaLia.WebAPI.Model.UI.Workflows.Workflow actualWorkflow = null;
					if (uid[1].Equals("[{Parent}]", StringComparison.OrdinalIgnoreCase))
					{
						if (workflowsService.Workflow.DataBinding.Object.Header.Count(pr => { return pr.Name.Equals("ParentWorkflowID", StringComparison.OrdinalIgnoreCase); }) > 0)
						{
							string k = workflowsService.Workflow.DataBinding.Object.Header.GetValue<string>("ParentWorkflowID");
							actualWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(k.ToLower(CultureInfo.InvariantCulture));
						}
						else if (workflowsService.Workflow.DataBinding.Object.Header.Count(pr => { return pr.Name.Equals("WorkflowParentID", StringComparison.OrdinalIgnoreCase); }) > 0)
						{
							string k = workflowsService.Workflow.DataBinding.Object.Header.GetValue<string>("WorkflowParentID");
							actualWorkflow = OpenNETCF.IoC.RootWorkItem.Items.Get<CylaLia.WebAPI.Model.UI.Workflows.Workflow>(k.ToLower(CultureInfo.InvariantCulture));
						}
						else
						{
							actualWorkflow = workflowsService.Stack.ElementAtOrDefault(workflowsService.Stack.CurrentPosition - 1);
						}
					}
					else if (uid[1].Trim(new char[] { '[', ']', '{', '}' }).Equals("Root", StringComparison.OrdinalIgnoreCase))
					{
						actualWorkflow = GetRootWorkflow(workflowsService, 0);
					}
					if (actualWorkflow != null)
						tmp[0] = String.Join(":", new string[] { uid[0], actualWorkflow.Uid });
				}
				// Joining with dots restores the remaining segments unchanged.
				return String.Join(".", tmp);
			}
			return value;
		}

		/// <summary>
		/// Recurses up the stack from position, skipping entries whose Name contains Menu or
		/// Container. Example: a stack of [MainMenu, Picking] skips MainMenu and returns Picking.
		/// </summary>
		public static CylaLia.WebAPI.Model.UI.Workflows.Workflow GetRootWorkflow(WorkflowsService workflowService, int position)
		{
			CylaLia.WebAPI.Model.UI.Workflows.Workflow rootWorkflow = workflowService.Stack.ElementAtOrDefault(position);
			if (rootWorkflow.Name.IndexOf("Menu", StringComparison.OrdinalIgnoreCase) > 0 || rootWorkflow.Name.IndexOf("Container", StringComparison.OrdinalIgnoreCase) > 0)
			{
				return GetRootWorkflow(workflowService, position + 1);
			}
			return rootWorkflow;
		}

	}
}
