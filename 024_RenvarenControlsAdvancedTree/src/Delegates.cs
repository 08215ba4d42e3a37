/*
 * Declares the delegate signatures for the tree's node, cell, button, link and tree-change events,
 * plus the internal enums that tag which kind of node or tree change an event reports.
 */
namespace Renvaren.Controls.AdvancedTree
{
    #region Delegates

    /// <summary>
    /// The change kind comes as a NodeEventArgsType value, with any extra data passed untyped in
    /// oParam.
    /// </summary>
    internal delegate void NodeChangedEventHandler(object sender, NodeEventArgsType e, object oParam);
    internal delegate void TreeChangedEventHandler(object sender, TreeChangedEventArgs e);
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);
    public delegate void NodeAddingEventHandler(object sender, NodeAddingEventArgs e);
    public delegate void CellEventHandler(object sender, CellEventArgs e);
    public delegate void NodeCancelEventHandler(object sender, NodeCancelEventArgs e);
    /// <summary>
    /// Has the same parameters as CellEventHandler but is a separate delegate type, so handlers of
    /// the two types are not interchangeable.
    /// </summary>
    public delegate void ButtonEventHandler(object sender, CellEventArgs e);
    public delegate void CustomizeCellEventHandler(object sender, CustomizeCellEventArgs e);
    public delegate void NodeEnteredEventHandler(object sender, NodeEnteredEventArgs e);
    public delegate void LinkEventHandler(object sender, LinkEventArgs e);
    #endregion

    #region Event Args

    internal enum NodeEventArgsType
    { 
        Empty,
       Selection,
       TemplateIndex,
       BeforeExpand,
       AfterExpand,
       BeforeCollapse,
       AfterCollapse
    }
    internal enum TreeEventArgsType
    { 
        Empty,
       /// <summary>
       /// Every nonzero value from Repaint to BeforeExpand is odd, so each includes Repaint's bit;
       /// AfterExpand through AfterCollapse become 52, 53 and 54.
       /// </summary>
       Repaint = 1,
       Resize = 3,
       Refresh = 5,
       VScroll = 9,
       NodeChange = 19,
       BeforeExpand = 51,
       AfterExpand,
       BeforeCollapse,
       AfterCollapse
    }
    internal enum ScrollOrientation
    { 
        HorizontalScroll,
        VerticalScroll
    }
    #endregion


    namespace Design
    {
        /// <summary>
        /// This is its own type in the Design namespace, with Content 0, Hidden 1 and Visible 2.
        /// </summary>
        public enum DesignerSerializationVisibility
        {
            Content, Hidden, Visible
        }
    }

}
