/*
 * Finds every non-abstract class in the running assembly whose direct base type is generic and
 * that implements ITransferProvider, and creates one instance of each.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace zenririx.SPNotifications.API.Transfer
{
    /// <summary>
    /// Transfer providers factory class
    /// </summary>
	internal class TransferProvidersFactory
	{
        /// <summary>
        /// Get transfer providers
        /// </summary>
        /// <returns></returns>
        public List<ITransferProvider> GetProviders()
		{
			// Types deriving from a non-generic base are not found. Each type needs a public
			// parameterless constructor, and every call returns new instances.
			return Assembly.GetExecutingAssembly().GetTypes()
				.Where(t =>
					t.BaseType != null && 
					t.BaseType.IsGenericType && 
					!t.IsAbstract &&
					typeof(ITransferProvider).IsAssignableFrom(t)
				)
				.Select(type => (ITransferProvider)Activator.CreateInstance(type))
				.ToList();
		}
	}
}
