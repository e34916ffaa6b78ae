/*
 * Builds one instance of every type in an assembly that derives from OzLimitation. The assembly is
 * the entry assembly or one loaded from a path.
 */
using Ozeki;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Ozeki;

[Serializable]
public static class OzLimitationDiscovery
{
	public static List<OzLimitation> Discover(string assemblyPath = null)
	{
		List<OzLimitation> list = new List<OzLimitation>();
		Assembly assembly;
		// A null or empty path falls back to the entry assembly, whose location is used in the
		// error message.
		if(string.IsNullOrEmpty(assemblyPath)) {
			assembly = Assembly.GetEntryAssembly();
			assemblyPath = assembly.Location;
		} else {
			assembly = Assembly.LoadFrom(assemblyPath);
		}
		try {
			// IsSubclassOf excludes OzLimitation itself. If GetTypes fails, the list is empty; if
			// CreateInstance fails, the instances already created are kept.
			foreach(Type item in assembly.GetTypes().Where((Type x) => x.IsSubclassOf(typeof(OzLimitation)))) {
				OzLimitation ozLimitation = Activator.CreateInstance(item) as OzLimitation;
				list.Add(ozLimitation);
			}
		} catch(Exception ex) {
			OzLogger.Log(OzFramework.LogSource, LogLevel.Error, "Could not load types from assembly '" + assemblyPath + "' to load limitation list. " + ex.Message);
		}
		return list;
	}
}
