using System;
using System.Globalization;

namespace NewWebAPIClients.Presenters
{
    using System.Linq;
    using System.Windows.Forms;
    using CylaLia.Controls;
    using CylaLia.WebAPI.Model;
    using CylaLia.WebAPI.Model.BusinessItem;
    using CylaLia.WebAPI.Model.UI.AppDescription;
    using NewWebAPIClients.Actions;
    using NewWebAPIClients.Exceptions;
    using OpenNETCF.IoC;
    using OpenNETCF.IoC.UI;
    using Renvaren.Controls.CommonControls;
    using PropertyDataType = CylaLia.WebAPI.Model.BusinessItem.BusinessProperty.PropertyDataType;

    /// <summary>
    /// The local step actions and the reading of a step's controls into the bound business item.
    /// </summary>
    public partial class WorkflowPresenter
    {
        /// <summary>
        /// Runs one local action, named by its Return (by its Url when Return is empty):
        /// "workflow.next" reads the view into the model, checking the required fields, and shows
        /// the next step; "workflow.back" and "workflow.root" go back one step or to the first;
        /// "workflow.quit" ends the workflow, or ends workflows until the one named by a ToName
        /// parameter is on top; "workflow:[{Parent}].quit" ends the workflow and its parent;
        /// "tooltip.name" shows or hides the tool tip menu "name". Anything else
        /// ("application.settings", "TimerHistory", ...) is handed to ActionsService as from the
        /// main menu. viewLoaded true means the view was already read into the model (or must not
        /// be, as for refresh actions); the result tells whether it has been read now.
        /// </summary>
        internal bool HandleLocalAction(object sender, bool viewLoaded, ActionDescription action)
        {
            var command = string.IsNullOrEmpty(action.Return) ? action.Url : action.Return;
            var parts = (command ?? string.Empty).ToLowerInvariant().Split('.');

            if (parts.Length > 1 && parts[0].StartsWith("workflow"))
            {
                switch (parts[1])
                {
                    case "next":
                        if (!viewLoaded)
                            LoadFromCurrentView(WorkflowService.CurrStep, false, "");
                        WorkflowService.Next();
                        return true;
                    case "back":
                        // Going back keeps what was typed, without asking for the required fields.
                        WorkflowService.Back(true);
                        return true;
                    case "root":
                        WorkflowService.RootWorkflow();
                        return viewLoaded;
                    case "quit":
                        var toName = action.Parameters == null ? null : action.Parameters.FirstOrDefault(p => "ToName".Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                        if (toName != null)
                        {
                            while (WorkflowService.Workflow != null && !toName.Value.Equals(GetLastStack().Name, StringComparison.CurrentCultureIgnoreCase))
                                WorkflowService.Quit();
                            return viewLoaded;
                        }
                        var depth = WorkflowService.Stack.Count;
                        WorkflowService.Quit();
                        // Quit may already have ended the parent, when it had no screen open.
                        if (parts[0].Contains("[{parent}]") && WorkflowService.Workflow != null && WorkflowService.Stack.Count == depth - 1)
                            WorkflowService.Quit();
                        return viewLoaded;
                }
            }
            else if (parts.Length > 1 && parts[0] == "tooltip")
            {
                ShowToolTip(command.Substring(command.IndexOf('.') + 1));
                return viewLoaded;
            }

            RootWorkItem.Services.Get<ActionsService>().HandleAction(action);
            return viewLoaded;
        }

        /// <summary>
        /// Reads the input controls of the step's view (text boxes, numeric boxes, combos, combo
        /// pickers, check boxes, dates, expanders) into the header properties they are bound to,
        /// converted to each property's DataType. Labels, lists and pictures only show data and
        /// are not read. Unless skipValidation is set, a required property left without a valid
        /// value throws PropertyNotSetException once all controls are read. A controlName reads
        /// that control alone.
        /// </summary>
        public void LoadFromCurrentView(int step, bool skipValidation, string controlName)
        {
            var st = WorkflowService.Workflow.Steps[step];
            var view = WorkItem.SmartParts.FirstOrDefault(s => s.Value.Name.Equals(st.Name, StringComparison.OrdinalIgnoreCase)).Value as SmartPart;
            if (view == null)
                return;

            var header = WorkflowService.Workflow.DataBinding.Object.Header;
            bool requiredFilled = true;
            foreach (Control c in view.Controls)
            {
                if (!string.IsNullOrEmpty(controlName) && !c.Name.Equals(controlName, StringComparison.OrdinalIgnoreCase))
                    continue;
                var item = st.Items.FirstOrDefault(it => it.Uid.Equals(c.Name, StringComparison.OrdinalIgnoreCase));
                if (item == null || item.Specyfic == null || item.Specyfic.Databind == null || string.IsNullOrEmpty(item.Specyfic.Databind.BindField)
                    || !"Header".Equals(item.Specyfic.Databind.DatasourceId, StringComparison.OrdinalIgnoreCase))
                    continue;
                var property = header.FirstOrDefault(p => p.Name.Equals(item.Specyfic.Databind.BindField, StringComparison.OrdinalIgnoreCase));
                object value;
                if (property == null || !ReadControlValue(c, out value))
                    continue;

                property.Value = ToPropertyValue(value, property.DataType);
                if (property.Required && !property.IsValidValue())
                    requiredFilled = false;
            }

            if (!skipValidation && !requiredFilled)
                throw new PropertyNotSetException();
        }

        /// <summary>
        /// The value an input control holds; false for controls that only show data. An empty
        /// date box gives null.
        /// </summary>
        private static bool ReadControlValue(Control c, out object value)
        {
            value = null;
            if (c is Renvaren.Controls.NumericUpDown.NumericUpDown)
                value = (c as Renvaren.Controls.NumericUpDown.NumericUpDown).Value;
            else if (c is CTCombo)
                value = (c as CTCombo).SelectedValue;
            else if (c is CTComboPicker)
                value = (c as CTComboPicker).Value;
            else if (c is TouchCheckBox)
                value = (c as TouchCheckBox).Checked;
            else if (c is CTDatePicker)
                value = string.IsNullOrEmpty(c.Text) ? null : (object)(c as CTDatePicker).Value;
            else if (c is CTExpanderCF)
                value = (c as CTExpanderCF).Value;
            else if (c is CylaLia.Controls.Controls.CTTextBox2 || c is TextBox || c is TouchTextBox)
                value = c.Text;
            else
                return false;
            return true;
        }

        /// <summary>
        /// Converts a control's value to the property's type: "12" to 12 for Int, "1,5" to 1.5
        /// for Double, 3m to 3.0 for Double. Empty text is null for every type but String, and
        /// text that is no value of the type stays as typed, so the required check fails on it.
        /// </summary>
        private static object ToPropertyValue(object value, PropertyDataType dataType)
        {
            var text = value as string;
            if (value == null || (text != null && text.Trim().Length == 0 && dataType != PropertyDataType.String))
                return dataType == PropertyDataType.String ? (object)(text ?? "") : null;
            try
            {
                switch (dataType)
                {
                    case PropertyDataType.Int:
                        return Convert.ToInt32(value, CultureInfo.InvariantCulture);
                    case PropertyDataType.Double:
                        return text != null ? NumberParser.ParseToDouble(text) : Convert.ToDouble(value, CultureInfo.InvariantCulture);
                    case PropertyDataType.Date:
                        return Convert.ToDateTime(value, CultureInfo.InvariantCulture);
                    case PropertyDataType.Boolean:
                        return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
                    case PropertyDataType.String:
                        return Convert.ToString(value, CultureInfo.InvariantCulture);
                }
            }
            catch (FormatException)
            {
            }
            catch (InvalidCastException)
            {
            }
            catch (OverflowException)
            {
            }
            return value;
        }
    }
}
