namespace Renvaren.Net
{
    /// <summary>
    /// Callback invoked when an asynchronous network operation completes.
    /// </summary>
    /// <param name="ar">The result of the operation.</param>
    public delegate void NetAsyncCallback(NetAsyncResult ar);
}
