/*
 * Adds a Queue helper that returns a caller-supplied fallback instead of throwing when the queue
 * is empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Nonlinear.Darlington.Parser
{
	public static class EnumerableExtensions
	{
		public static T DequeueOrDefault<T>(this Queue<T> queue, T defVal)
		{
			return !queue.Any() ? defVal : queue.Dequeue();
		}
	}
}
