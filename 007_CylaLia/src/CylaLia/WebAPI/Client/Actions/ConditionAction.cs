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

        /// <summary>
        /// Returns true when the action should run; with no condition, or neither CompareValue nor
        /// Empty set, it always runs.
        /// </summary>
        public static bool ToDoLoad(BusinessItem value, ActionDescription action)
        {
            if (action.Condition != null)
            {
                int num;
                if (action.Condition.CompareValue)
                {
                    string[] strArray = action.Condition.Field.Split(new char[] { ',' });
                    string[] strArray2 = action.Condition.Value.Split(new char[] { ',' });
                    List<string> list = new List<string>();
                    foreach (string str in strArray)
                    {
                        if (str.StartsWith("UserFields"))
                        {
                            // Skips the prefix plus one separator character, so "UserFields.Lot"
                            // looks up "Lot".
                            string itmv = str.Substring("UserFields".Length + 1);
                            if ((value.UserFields != null) && value.UserFields.Exists(prp => prp.Name.Equals(itmv, StringComparison.InvariantCultureIgnoreCase)))
                            {
                                list.Add(value.UserFields.FirstOrDefault(prp => prp.Name.Equals(itmv, StringComparison.InvariantCultureIgnoreCase)).Value.ToString());
                                continue;
                            }
                            // A missing user field compares as the literal text "null", so a
                            // configured value "null" matches it.
                            list.Add("null");
                            continue;
                        }
                        if (value.Header.Exists(prp => prp.Name.Equals(str, StringComparison.InvariantCultureIgnoreCase)))
                        {
                            list.Add(value.Header.FirstOrDefault<BusinessProperty>(prp => prp.Name.Equals(str, StringComparison.InvariantCultureIgnoreCase)).Value.ToString());
                            continue;
                        }
                        // Fields not in the header are resolved as parameter paths split on '.'.
                        ActionParameter parameter = new ActionParameter();
                        PresenterTools.GetParameterValue(null, parameter, str.Split(new char[] { '.' }));
                        list.Add(parameter.Value.ToString());
                    }
                    // Values are matched positionally and case-insensitively; extra fields beyond
                    // the value count are ignored, but fewer resolved fields than values fails.
                    for (num = 0; num < strArray2.Count<string>(); num++)
                    {
                        if ((list.Count - 1) < num)
                        {
                            return false;
                        }
                        if (!strArray2[num].Equals(list[num], StringComparison.InvariantCultureIgnoreCase))
                        {
                            return false;
                        }
                    }
                }
                else if (action.Condition.Empty)
                {
                    List<bool> list2 = new List<bool>();
                    List<bool> list3 = new List<bool>();
                    foreach (string str2 in action.Condition.Value.Split(new char[] { ',' }))
                    {
                        // Unparseable flags count as false, meaning "expected empty".
                        bool result = false;
                        try
                        {
                            result = bool.Parse(str2);
                        }
                        catch
                        {
                        }
                        list3.Add(result);
                    }
                    foreach (string str3 in action.Condition.Field.Split(new char[] { ',' }))
                    {
                        // A field missing from the header gives a null property here, so every
                        // listed field must exist.
                        list2.Add(value.Header.FirstOrDefault(prp => prp.Name.Equals(str3, StringComparison.InvariantCultureIgnoreCase)).IsValue());
                    }
                    // Loops run over the flag count, so more flags than fields will index past the
                    // field list.
                    if (string.IsNullOrEmpty(action.Condition.CompareType) || action.Condition.CompareType.Equals("AND", StringComparison.InvariantCultureIgnoreCase))
                    {
                        for (num = 0; num < list3.Count; num++)
                        {
                            if (list2[num] != list3[num])
                            {
                                return false;
                            }
                        }
                    }
                    else if (action.Condition.CompareType.Equals("OR", StringComparison.InvariantCultureIgnoreCase))
                    {
                        // One field as expected is enough.
                        for (num = 0; num < list3.Count; num++)
                        {
                            if (list2[num] == list3[num])
                            {
                                return true;
                            }
                        }
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
