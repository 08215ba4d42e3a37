/*
 * Declares an empty OpenNETCF IoC work item subclass; all its behaviour comes from the WorkItem
 * base class.
 */
using OpenNETCF.IoC;

namespace NewWebAPIClients.WorkItems
{
    public class WorkflowWorkItem : WorkItem
    {
    }
}
