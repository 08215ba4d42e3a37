/*
 * Carries a tree refresh notification of the Refresh type with no node, optionally naming a
 * template and whether bounds are reset.
 */
namespace Renvaren.Controls.AdvancedTree
{
#region TreeRefreshEventArgs
	internal class TreeRefreshEventArgs : TreeChangedEventArgs
	{
		public NodeTemplate Template;
		public bool ResetBounds;

		private TreeRefreshEventArgs(NodeTemplate nt, bool bResetBounds)
			: base(TreeEventArgsType.Refresh, null)
		{
			Template = nt;
			ResetBounds = bResetBounds;
		}
		/// <summary>
		/// Passing a template always requests a bounds reset; the parameterless form requests none.
		/// </summary>
		public TreeRefreshEventArgs(NodeTemplate nt)
			: this(nt, true)
		{ }

		public TreeRefreshEventArgs(bool bResetBounds)
			: this((NodeTemplate)null, bResetBounds)
		{ }

		public TreeRefreshEventArgs()
			: this((NodeTemplate)null, false)
		{ }

	}
#endregion
}
