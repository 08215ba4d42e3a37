/*
 * Holds the identity of the current workflow step and its WMS transaction number.
 */
namespace CylaLia.WebAPI.Client.Model.FormData
{
    public class CurrentFormData
    {
        public int WMSTransaction { get; set; }

        public string WMSFormId
        {
            get
            {
                // For example, workflow "Receive" at step "Scan" gives "[Receive][Scan]".
                return string.Format("[{0}][{1}]", this.WorkflowName, this.WorkflowStepName);
            }
        }

        public string WorkflowName { get; set; }

        public string WorkflowStepName { get; set; }
    }
}
