/*
 * Decides whether an action applies to a business item by checking the action's condition, if it
 * has one. In value-compare mode, each comma-separated field is resolved to a string and compared
 * by position with the comma-separated expected values. The field is read from the item's user
 * fields when it has the "UserFields" prefix, otherwise from its header properties, and otherwise
 * through PresenterTools using a dot-split path. In empty mode, each header field's IsValue result
 * is checked against the true/false flags, and the checks are combined with AND or OR.
 */
using CylaLia.WebAPI.Client.Presenters;
using CylaLia.WebAPI.Model.BusinessItem;
using CylaLia.WebAPI.Model.BusinessItem.Base;
using CylaLia.WebAPI.Model.UI.AppDescription;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CylaLia.WebAPI.Client.Actions
{
    public class ConditionAction
    {
        private const string UserFields = "UserFields";

        public static bool ToDoLoad(BusinessItem value, ActionDescription action)
        {
            if (action.Condition != null)
            {
                int num;
                if (action.Condition.CompareValue)
                {
                    string[] fields = action.Condition.Field.Split(new char[] { ',' });
                    string[] values = action.Condition.Value.Split(new char[] { ',' });
                    List<string> fieldValues = new List<string>();
                    foreach (string field in fields)
                    {
                        if (field.StartsWith("UserFields"))
                        {
                            // Skips the prefix plus one separator character, so "UserFields.Color"
                            // gives "Substring(11)", which is "Color".
                            string userField = field.Substring("UserFields".Length + 1);
                            if ((value.UserFields != null) && value.UserFields.Exists(prp => prp.Name.Equals(userField, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                fieldValues.Add(value.UserFields.FirstOrDefault(prp => prp.Name.Equals(userField, StringComparison.InvariantCultureIgnoreCase)).Value.ToString());
                                continue;
                            }
                            // A user field that is missing or absent is recorded as the literal
                            // text "null", so an expected value of "null" matches it.
                            fieldValues.Add("null");
                            continue;
                        }
                        if (value.Header.Exists(prp => prp.Name.Equals(field, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            fieldValues.Add(value.Header.FirstOrDefault<BusinessProperty>(prp => prp.Name.Equals(field, StringComparison.InvariantCultureIgnoreCase)).Value.ToString());
                            continue;
                        }
                        ActionParameter parameter = new ActionParameter();
                        // With a null first argument, the resolved value comes back through the
                        // parameter object, and its Value is used as the compared text.
                        PresenterTools.GetParameterValue(null, parameter, field.Split(new char[] { '.' }));
                        fieldValues.Add(parameter.Value.ToString());
                    }
                    // The loop runs over the expected values, so any extra resolved fields are
                    // ignored. With values "A,B" and a single field, num=1 finds Count-1=0 < 1 and
                    // the method returns false.
                    for (num = 0; num < values.Count<string>(); num++)
                    {
                        if ((fieldValues.Count - 1) < num)
                        {
                            return false;
                        }
                        // Matching is case-insensitive and exact, so "Open" matches "open" but not
                        // "Open " with a trailing space.
                        if (!values[num].Equals(fieldValues[num], StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                }
                else if (action.Condition.Empty)
                {
                    List<bool> filled = new List<bool>();
                    List<bool> expectedFilled = new List<bool>();
                    foreach (string flag in action.Condition.Value.Split(new char[] { ',' }))
                    {
                        bool result = false;
                        try
                        {
                            // A flag that cannot be parsed counts as false, which means the field
                            // is expected to be empty.
                            result = bool.Parse(flag);
                        }
                        catch
                        {
                        }
                        expectedFilled.Add(result);
                    }
                    foreach (string field in action.Condition.Field.Split(new char[] { ',' }))
                    {
                        // Filled states are stored in field order and are later paired by index
                        // with the flags parsed above.
                        filled.Add(value.Header.FirstOrDefault(prp => prp.Name.Equals(field, StringComparison.InvariantCultureIgnoreCase)).IsValue());
                    }
                    // An empty CompareType means AND. A type other than AND or OR skips both
                    // branches and reaches the final return true.
                    if (string.IsNullOrEmpty(action.Condition.CompareType) || action.Condition.CompareType.Equals("AND", StringComparison.InvariantCultureIgnoreCase))
                    {
                        for (num = 0; num < expectedFilled.Count; num++)
                        {
                            if (filled[num] != expectedFilled[num])
                            {
                                return false;
                            }
                        }
                    }
                    else if (action.Condition.CompareType.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // One field as expected is enough.
                        for (num = 0; num < expectedFilled.Count; num++)
                        {
                            if (filled[num] == expectedFilled[num])
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
            }
            // Reached when there is no condition, when every value matches, when every AND check
            // passes, or when neither mode is set.
            return true;
        }
    }
}
