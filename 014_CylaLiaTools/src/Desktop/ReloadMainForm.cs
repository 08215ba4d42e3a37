namespace CylaLia.Tools.Desktop
{
    public delegate void ReloadMainFormHandler();

    /// <summary>
    /// Tells the program to rebuild the main form after the user signed in again.
    /// </summary>
    public class ReloadMainForm
    {
        private static readonly ReloadMainForm _manager = new ReloadMainForm();

        public static ReloadMainForm Manager
        {
            get { return _manager; }
        }

        public event ReloadMainFormHandler ReloadMainFormEvent;

        /// <summary>
        /// Raises ReloadMainFormEvent.
        /// </summary>
        public void DoEventLoginFormLoad()
        {
            ReloadMainFormHandler handler = ReloadMainFormEvent;
            if (handler != null)
                handler();
        }
    }
}
