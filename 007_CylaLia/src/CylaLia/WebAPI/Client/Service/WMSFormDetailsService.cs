/*
 * Builds a CurrentFormData snapshot from the workflow service registered in the OpenNETCF IoC root
 * container. It takes the workflow name and the name of the step at CurrentStep. It also takes the
 * bound item's TransactionWMS header value when that property exists.
 */
using CylaLia.WebAPI.Client.Model.FormData;
using CylaLia.WebAPI.Model.BusinessItem;
using System;
using NewWebAPIClients.Actions;

namespace CylaLia.WebAPI.Client.Service
{
    public class WMSFormDetailsService
    {
        public CurrentFormData GetCurrentWMSFormDetails()
        {
            var wfService = OpenNETCF.IoC.RootWorkItem.Services.Get<WorkflowsService>();
            // Without a registered service, the result has null names and a transaction of 0.
            if (wfService == null)
            {
                return new CurrentFormData();
            }
            var workflow = wfService.Workflow;
            CurrentFormData data = new CurrentFormData();
            data.WorkflowName = workflow.Name;
            int currentStep = workflow.CurrentStep;
            data.WorkflowStepName = workflow.Steps[currentStep].Name;
            BusinessItem businessItem = workflow.DataBinding.Object;
            if (businessItem != null)
            {
                // This name check is case-sensitive, unlike the comparisons in ConditionAction.
                if (businessItem.Header.Exists(pr => pr.Name.Equals("TransactionWMS")))
                {
                    data.WMSTransaction = (int)businessItem["TransactionWMS"];
                }
            }
            return data;
        }
    }
}
