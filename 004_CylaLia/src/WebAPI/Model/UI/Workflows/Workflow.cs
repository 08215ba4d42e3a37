using System;
using CylaLia.WebAPI.Model.UI.AppDescription;

namespace CylaLia.WebAPI.Model.UI.Workflows
{
    /// <summary>
    /// A workflow the server sends: its steps (one screen each), the step shown now and the
    /// business item its screens are bound to.
    /// </summary>
    public class Workflow : ICloneable
    {
        public string Uid { get; set; }

        public string Name { get; set; }

        public Step[] Steps { get; set; }

        /// <summary>
        /// Index into Steps of the step shown now.
        /// </summary>
        public int CurrentStep { get; set; }

        public DataBinding DataBinding { get; set; }

        /// <summary>
        /// Menus a local action can show over a step, found by Name.
        /// </summary>
        public WorkflowToolTip[] ToolTips { get; set; }

        /// <summary>
        /// Goes to the first step.
        /// </summary>
        public void Start()
        {
            CurrentStep = 0;
        }

        /// <summary>
        /// Goes to the next step; on the last step it stays there.
        /// </summary>
        public void Next()
        {
            if (Steps != null && CurrentStep < Steps.Length - 1)
                CurrentStep++;
        }

        /// <summary>
        /// Goes to the previous step and returns the step now shown; on the first step it stays
        /// there, so the caller sees the same position and knows there is no step before.
        /// </summary>
        public int Back()
        {
            if (CurrentStep > 0)
                CurrentStep--;
            return CurrentStep;
        }

        /// <summary>
        /// Goes to the first step and returns it; the caller sees no change when it was there
        /// already.
        /// </summary>
        public int Root()
        {
            CurrentStep = 0;
            return CurrentStep;
        }

        /// <summary>
        /// The copy gets its own business item, so a kept workflow hands out copies whose data
        /// can change without touching it. Steps and tool tips are shared.
        /// </summary>
        public object Clone()
        {
            var result = this.MemberwiseClone() as Workflow;
            if (DataBinding != null)
                result.DataBinding = DataBinding.Clone() as DataBinding;
            return result;
        }
    }

    /// <summary>
    /// The business item a workflow's screens show and edit.
    /// </summary>
    public class DataBinding : ICloneable
    {
        public BusinessItem.BusinessItem Object { get; set; }

        public object Clone()
        {
            var result = this.MemberwiseClone() as DataBinding;
            if (Object != null)
                result.Object = Object.Clone() as BusinessItem.BusinessItem;
            return result;
        }
    }

    /// <summary>
    /// One screen of a workflow.
    /// </summary>
    public class Step
    {
        /// <summary>
        /// Name of the step's view; views are found by it.
        /// </summary>
        public string Name { get; set; }

        public string HiddenName { get; set; }

        /// <summary>
        /// "Refresh" rebuilds the step's view each time it is shown.
        /// </summary>
        public string BeforeStep { get; set; }

        /// <summary>
        /// The step shows the weight scale panel.
        /// </summary>
        public bool WeightEnabled { get; set; }

        /// <summary>
        /// Bind field of the control that gets the focus.
        /// </summary>
        public string FocusedElement { get; set; }

        public Item[] Items { get; set; }

        /// <summary>
        /// Actions run each time the step is shown.
        /// </summary>
        public RefreshData Refresh { get; set; }
    }

    /// <summary>
    /// A menu of items shown over a step, at Bounds ("x,y,width,height").
    /// </summary>
    public class WorkflowToolTip
    {
        public string Name { get; set; }

        public string Bounds { get; set; }

        public Item[] Items { get; set; }
    }
}
