/*
 * Implements the dispose pattern: subclasses override Dispose(bool), which gets true from
 * Dispose() and false from the finalizer.
 */
using System;

namespace Renvaren.Controls
{
	public class Disposable : IDisposable
	{
		public Disposable()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		~Disposable()
		{
			Dispose(false);
		}
	}
}
