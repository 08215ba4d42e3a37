namespace Renvaren.Location.Services
{
    /// <summary>
    /// Represents an asynchronous service request.
    /// </summary>
    public interface IAsyncServiceRequest
    {
        /// <summary>
        /// Gets the user state of the request.
        /// </summary>
        object AsyncState { get; }

        /// <summary>
        /// Aborts the request.
        /// </summary>
        void Abort();
    }
}
