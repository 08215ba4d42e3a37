// Stand-in for OpenNETCF.IoC.UI (not served by any registry here): smart parts, workspaces and the
// smart client application start, with only the members the program calls. Written from its callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace OpenNETCF.IoC.UI
{
    /// <summary>
    /// A screen that a workspace shows.
    /// </summary>
    public interface ISmartPart : IDisposable
    {
        string Name { get; set; }

        Control Parent { get; set; }
    }

    /// <summary>
    /// A user control that a workspace can show.
    /// </summary>
    public class SmartPart : UserControl, ISmartPart
    {
    }

    /// <summary>
    /// A control that shows smart parts and tells which one is active.
    /// </summary>
    public abstract class Workspace : Control
    {
        private readonly List<ISmartPart> m_smartParts = new List<ISmartPart>();

        public event EventHandler<DataEventArgs<ISmartPart>> SmartPartActivated;

        public event EventHandler<DataEventArgs<ISmartPart>> SmartPartDeactivated;

        public ISmartPart ActiveSmartPart { get; private set; }

        public IEnumerable<ISmartPart> SmartParts
        {
            get { return m_smartParts.ToList(); }
        }

        /// <summary>
        /// Shows the smart part, adding it first when the workspace does not hold it yet, and makes it
        /// the active one.
        /// </summary>
        public void Show(ISmartPart smartPart)
        {
            if (smartPart == null) throw new ArgumentNullException("smartPart");
            if (!m_smartParts.Contains(smartPart))
            {
                m_smartParts.Add(smartPart);
                OnSmartPartAdded(smartPart);
            }
            Activate(smartPart);
        }

        /// <summary>
        /// Removes the smart part; when it was the active one, the one shown before it becomes active.
        /// </summary>
        public void Close(ISmartPart smartPart)
        {
            if (smartPart == null || !m_smartParts.Contains(smartPart)) return;
            bool wasActive = ReferenceEquals(ActiveSmartPart, smartPart);
            if (wasActive)
            {
                ActiveSmartPart = null;
                OnSmartPartDeactivated(smartPart);
            }
            m_smartParts.Remove(smartPart);
            OnSmartPartClosed(smartPart);
            if (wasActive && m_smartParts.Count > 0)
            {
                Activate(m_smartParts[m_smartParts.Count - 1]);
            }
        }

        private void Activate(ISmartPart smartPart)
        {
            if (ReferenceEquals(ActiveSmartPart, smartPart))
            {
                OnSmartPartShown(smartPart);
                return;
            }
            var previous = ActiveSmartPart;
            ActiveSmartPart = smartPart;
            // The last shown goes to the end, so closing it brings back the one before.
            m_smartParts.Remove(smartPart);
            m_smartParts.Add(smartPart);
            OnSmartPartShown(smartPart);
            if (previous != null)
                OnSmartPartDeactivated(previous);
            OnSmartPartActivated(smartPart);
        }

        protected abstract void OnSmartPartAdded(ISmartPart smartPart);

        protected abstract void OnSmartPartShown(ISmartPart smartPart);

        protected abstract void OnSmartPartClosed(ISmartPart smartPart);

        protected virtual void OnSmartPartActivated(ISmartPart smartPart)
        {
            var handler = SmartPartActivated;
            if (handler != null) handler(this, new DataEventArgs<ISmartPart>(smartPart));
        }

        protected virtual void OnSmartPartDeactivated(ISmartPart smartPart)
        {
            var handler = SmartPartDeactivated;
            if (handler != null) handler(this, new DataEventArgs<ISmartPart>(smartPart));
        }
    }

    /// <summary>
    /// Shows one smart part at a time, filling the workspace: the last shown is on top.
    /// </summary>
    public class DeckWorkspace : Workspace
    {
        protected override void OnSmartPartAdded(ISmartPart smartPart)
        {
            var control = smartPart as Control;
            if (control == null) return;
            control.Dock = DockStyle.Fill;
            Controls.Add(control);
        }

        protected override void OnSmartPartShown(ISmartPart smartPart)
        {
            var control = smartPart as Control;
            if (control == null) return;
            foreach (Control other in Controls)
            {
                if (!ReferenceEquals(other, control)) other.Visible = false;
            }
            control.Visible = true;
            control.BringToFront();
            // The part shown takes the keyboard when the focus was on a part now hidden (Mono then
            // leaves no control focused, and the form's keys would go nowhere).
            if (!control.ContainsFocus)
                control.Focus();
        }

        protected override void OnSmartPartClosed(ISmartPart smartPart)
        {
            var control = smartPart as Control;
            if (control != null && Controls.Contains(control))
                Controls.Remove(control);
        }
    }

    /// <summary>
    /// Starts a program whose main window is TShell.
    /// </summary>
    public abstract class SmartClientApplication<TShell> where TShell : Form, new()
    {
        /// <summary>
        /// Creates the shell, registers the services, and runs the shell until it closes.
        /// </summary>
        public void Start()
        {
            var shell = new TShell();
            AddServices();
            AfterShellCreated();
            Application.Run(shell);
        }

        public virtual void AddServices()
        {
        }

        protected virtual void AfterShellCreated()
        {
        }
    }
}
