using System;
using System.Collections.Generic;

namespace Talrafen.Util
{
	/// <summary>
	/// The program's service locator: the start registers a service, and the code resolves it.
	/// </summary>
	public static class Dependency
	{
		private static readonly Dictionary<Type, object> 등록된서비스 = new Dictionary<Type, object>();

		public static void Register<T>(T service)
		{
			lock (등록된서비스)
				등록된서비스[typeof(T)] = service;
		}

		public static T Resolve<T>()
		{
			lock (등록된서비스)
				return (T)등록된서비스[typeof(T)];
		}
	}
}
