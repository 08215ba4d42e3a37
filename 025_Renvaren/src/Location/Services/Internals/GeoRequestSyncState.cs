/*
 * Lets a caller block until an asynchronous geo request ends. SetCompleted stores the result and
 * then signals, so WaitForCompletion returns it once the event is set.
 */
using System.ComponentModel;
using System.Threading;

using Renvaren.Location.Services.GeoRoute;

namespace Renvaren.Location.Services.Internals
{
	internal class GeoRequestSyncState

	{
		AsyncCompletedEventArgs _Result;
		ManualResetEvent _CompleteEvent = new ManualResetEvent(false);

		public void SetCompleted(AsyncCompletedEventArgs result)
		{
			_Result = result;
			_CompleteEvent.Set();
		}

		public AsyncCompletedEventArgs WaitForCompletion()
		{
			_CompleteEvent.WaitOne();
			return _Result;
		}
	}
}
