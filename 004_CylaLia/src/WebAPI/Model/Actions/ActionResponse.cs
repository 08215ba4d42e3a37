using CylaLia.WebAPI.Model.Enums;

namespace CylaLia.WebAPI.Model.Actions
{
    /// <summary>
    /// Reply of kind "ActionResponse": how an action went and what the client does next.
    /// </summary>
    public class ActionResponse
    {
        public ActionStatus Status { get; set; }

        public bool ShowMessage { get; set; }

        public string Message { get; set; }

        /// <summary>
        /// The current step's view is loaded again.
        /// </summary>
        public bool RefreshUI { get; set; }

        /// <summary>
        /// What Content holds; for BusinessItem its header fields are asked from the user.
        /// </summary>
        public ContentType ContentType { get; set; }

        /// <summary>
        /// JSON of the content; ToString gives its text.
        /// </summary>
        public object Content { get; set; }
    }
}
