/*
 * Creates objects through their parameterless constructor and rewraps any failure as an
 * InvalidOperationException that names the type and keeps the original as its inner exception.
 */
using System;

namespace Topten.JsonKit
{
    static class DecoratingActivator
    {
		public static object CreateInstance(Type t)
		{
			try
			{
				return Activator.CreateInstance(t);
			}
			catch (Exception x)
			{
				// throw custom exception
				throw new InvalidOperationException(string.Format("Failed to create instance of type '{0}'", t.FullName), x);
			}
		}
	}

	class CancelReaderException : Exception
	{
		public CancelReaderException()
		{
		}
	}
}
