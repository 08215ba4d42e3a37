using System;
using System.Linq;

namespace CylaLia.WebAPI.Model.UI.AppDescription
{
    /// <summary>
    /// An action of an item. Type "remote" calls the server at Url, "local" runs a client
    /// command named by Url (e.g. "application.quit"). Return says what the reply is for
    /// ("workflow", "save", or the business item to replace).
    /// </summary>
    public class ActionDescription : ICloneable
    {
        public string Id { get; set; }

        public string Type { get; set; }

        public string Url { get; set; }

        public string Return { get; set; }

        /// <summary>
        /// Control event the action runs on, as text: "3" click, "99" list selection, "98" list
        /// button or selection, "97" combo value change, "0" text change, "100" templated cell.
        /// </summary>
        public string OnEvent { get; set; }

        /// <summary>
        /// When set, the workflow this action loads is fetched once and kept under this id.
        /// </summary>
        public string ConstWorkflowId { get; set; }

        /// <summary>
        /// "uri" parameters go into the query string, the "content" parameter is the body.
        /// </summary>
        public ActionParameter[] Parameters { get; set; }

        public Condition Condition { get; set; }

        /// <summary>
        /// Parameters and condition are copied too, so resolving the copy's parameter values
        /// leaves the description unchanged.
        /// </summary>
        public object Clone()
        {
            var result = this.MemberwiseClone() as ActionDescription;
            if (Parameters != null)
                result.Parameters = Parameters.Select(p => p.Clone() as ActionParameter).ToArray();
            if (Condition != null)
                result.Condition = Condition.Clone() as Condition;
            return result;
        }
    }

    /// <summary>
    /// A parameter of an action. Value may name where the value comes from, e.g.
    /// "header.ItemCode" or "workflow.object" (see PresenterTools).
    /// </summary>
    public class ActionParameter : ICloneable
    {
        public string Name { get; set; }

        /// <summary>
        /// "uri", "content" or "jsonContent".
        /// </summary>
        public string Type { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// Type of a jsonContent value: "int", "string", "bool", "date" or "double".
        /// </summary>
        public string OutputType { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    /// <summary>
    /// When an action runs (see ConditionAction). Field and Value are comma-separated lists
    /// matched by position.
    /// </summary>
    public class Condition : ICloneable
    {
        /// <summary>
        /// Run only when the fields hold the values.
        /// </summary>
        public bool CompareValue { get; set; }

        /// <summary>
        /// Run only when the fields are filled or empty as the values ("true"/"false") say.
        /// </summary>
        public bool Empty { get; set; }

        public string Field { get; set; }

        public string Value { get; set; }

        /// <summary>
        /// "AND" (also when empty) or "OR".
        /// </summary>
        public string CompareType { get; set; }

        /// <summary>
        /// Once this action has run, the item's remaining actions are skipped.
        /// </summary>
        public bool IgnoreNextActions { get; set; }

        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
