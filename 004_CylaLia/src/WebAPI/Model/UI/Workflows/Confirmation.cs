/*
 * Holds the texts for a workflow confirmation prompt. The constructor sets every field to an empty
 * string, so no field starts out null.
 */
using System.Xml.Serialization;

namespace CylaLia.WebAPI.Model.UI.Workflows
{
    public class Confirmation
    {
        public string Message;
        public string ApproveText;
        public string DenialText;
        public string ResponsiblePerson;

        public Confirmation()
        {
            Message = "";
            ApproveText = "";
            DenialText = "";
            ResponsiblePerson = "";
        }
    }
}
