using System.Collections.Concurrent;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;

namespace Ozeki
{
    /// <summary>
    /// Provides helper methods for reflection-based operations.
    /// </summary>
    public class OzReflection
    {
        /// <summary>
        /// Retrieves a specific custom attribute applied to a type.
        /// </summary>
        /// <param name="objectType">The type to inspect.</param>
        /// <param name="attributeType">The attribute type to search for.</param>
        /// <returns>
        /// The first matching <see cref="Attribute"/>, or <c>null</c> if not found.
        /// </returns>
        public static Attribute GetCustomAttribute(Type objectType, Type attributeType)
        {
            if (objectType != null && attributeType != null)
            {
                // Inherited attributes count. If several match, only the first is returned.
                object[] attributes = objectType.GetCustomAttributes(attributeType, true);

                if (attributes.Length > 0)
                {
                    return attributes[0] as Attribute;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves a custom attribute of the specified generic type from a type.
        /// </summary>
        /// <typeparam name="TAttr">Attribute type to retrieve.</typeparam>
        /// <param name="objectType">The type to inspect.</param>
        /// <returns>
        /// The attribute instance if found; otherwise <c>null</c>.
        /// </returns>
        public static TAttr GetCustomAttribute<TAttr>(Type objectType) where TAttr : Attribute
        {
            // Returns null when the attribute is absent or either argument is null.
            return GetCustomAttribute(objectType, typeof(TAttr)) as TAttr;
        }

        /// <summary>
        /// Checks whether a type has a specific custom attribute.
        /// </summary>
        /// <param name="objectType">The type to inspect.</param>
        /// <param name="attributeType">The attribute type to check for.</param>
        /// <returns><c>true</c> if the attribute is present; otherwise <c>false</c>.</returns>
        public static bool HasCustomAttribute(Type objectType, Type attributeType)
        {
            return (GetCustomAttribute(objectType, attributeType) != null);
        }

        /// <summary>
        /// Finds all types derived from a base type within a specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to search.</param>
        /// <param name="baseType">The base type from which derived types must inherit.</param>
        /// <returns>
        /// A list of derived types excluding the base type itself.
        /// </returns>
        public static List<Type> FindDerivedTypes(Assembly assembly, Type baseType)
        {
            List<Type> types = (from t in OzReflection.GetTypesFromAssembly(assembly)
                                where baseType.IsAssignableFrom(t)
                                select t).ToList();

            // IsAssignableFrom is true for the type itself, so it is removed here. Abstract types
            // and, for an interface base, derived interfaces stay in.
            types.Remove(baseType);
            return types;
        }

        /// <summary>
        /// Finds all derived types of a base type by scanning all loaded or referenced assemblies.
        /// </summary>
        /// <param name="baseType">The base type from which derived types must inherit.</param>
        /// <returns>
        /// An array of all discovered derived types.
        /// </returns>
        public static Type[] FindDerivedTypesInAllAssemblies(Type baseType, bool removeAbstract = false)
        {
            return FindDerivedTypesInAllAssemblies(OzReflection.GetAssemblies(), baseType, removeAbstract);
        }

        /// <summary>
        /// Finds all derived types of a base type within a specified list of assemblies.
        /// </summary>
        /// <param name="assemblies">The list of assemblies to scan.</param>
        /// <param name="baseType">The base type from which derived types must inherit.</param>
        /// <returns>
        /// An array of all discovered derived types.
        /// </returns>
        public static Type[] FindDerivedTypesInAllAssemblies(List<Assembly> assemblies, Type baseType, bool removeAbstract = false)
        {
            List<Type> types = new List<Type>();

            foreach (Assembly item in assemblies)
            {
                if (canParseAssembly(item))
                {
                    try
                    {
                        DateTime start = OzDateTime.Now;
                        List<Type> foundTypes = FindDerivedTypes(item, baseType);
                        types.AddRange(foundTypes);
                        // Only logs; a scan of one assembly taking over two seconds does not stop
                        // the search.
                        if (start.AddSeconds(2) < OzDateTime.Now)
                        {
                            OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Debug,
                                $"Dll parsing too slow. {item.ManifestModule.Name}. {(OzDateTime.Now - start).TotalSeconds} sec.");
                        }
                    }
                    catch (Exception ex)
                    {
                        OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Could not load all types from assembly. " + item.ToString() + ". " + ex.Message);
                    }
                }
            }

            if (removeAbstract)
            {
                types.RemoveAll(x => x.IsAbstract);
            }

            // Duplicates are dropped by simple Name, not FullName. The first type found in
            // assembly order wins, so a same-named type in another namespace or assembly never
            // appears in the result.
            List<Type> found = new List<Type>();
            List<string> names = new List<string>();
            foreach (var type in types)
            {
                if (!names.Contains(type.Name))
                {
                    names.Add(type.Name);
                    found.Add(type);
                }
            }

            return found.ToArray();
        }

        /// <summary>
        /// When the name is empty or no qualified assembly has this simple name, the input comes
        /// back unchanged instead of a path.
        /// </summary>
        public static string GetAssemblyLocation(string assemblyNameWithoutExt)
        {
            if (string.IsNullOrEmpty(assemblyNameWithoutExt))
            {
                return assemblyNameWithoutExt;
            }
            var ass = GetAssemblies(new[] { assemblyNameWithoutExt }).FirstOrDefault();
            if (ass == null)
            {
                return assemblyNameWithoutExt;
            }
            return ass.Location;
        }

        /// <summary>
        /// Determines whether an assembly should be parsed.
        /// </summary>
        /// <param name="assembly">The assembly to evaluate.</param>
        /// <returns>
        /// <c>false</c> for system assemblies with known problematic characteristics; otherwise <c>true</c>.
        /// </returns>
        private static bool canParseAssembly(Assembly assembly)
        {
            // Assemblies whose module name starts with "Ozeki.Libs" are never scanned, although
            // that prefix qualifies them for the assembly list.
            if (assembly.ManifestModule.Name.StartsWith("Ozeki.Libs"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Safely retrieves all types from a given assembly.
        /// </summary>
        /// <param name="assembly">The assembly to inspect.</param>
        /// <returns>
        /// An array of <see cref="Type"/> objects, or <c>null</c> if loading fails.
        /// </returns>
        private static Type[] GetTypesFromAssembly(Assembly assembly)
        {
            Type[] allTypes = null;

            // Assemblies whose full name contains "Ext.Browser.CEF" are never scanned; the
            // serial-port extension is skipped only on Android.
            if (assembly.FullName.Contains("Ext.Browser.CEF"))
                return new Type[] { };

            if (assembly.FullName.Contains("Ext.HW.SerialPorts"))
            {
                if (CyneTraWindows.IsRunningOnAndroid())
                    return new Type[] { };
            }

            try
            {
                allTypes = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                // On a partial load, the types that did load are kept; entries for types that
                // failed are null and are removed.
                allTypes = ex.Types.Where(x => x != null).ToArray();
            }
            catch (Exception ex)
            {
                // Any other failure returns null rather than an empty array. Callers that
                // enumerate the result must handle that.
                OzLogger.Log(OzLogger.DefaultLogSource, LogLevel.Error, "Could not get types from assembly. " + assembly.ToString() + ". " + ex.Message);
            }

            return allTypes;
        }

        /// <summary>
        /// Returns a type followed by its base types up to a specified type.
        /// </summary>
        /// <param name="from">The derived type to start from.</param>
        /// <param name="to">The base type to stop at (exclusive).</param>
        public static List<Type> GetRecursiveTypes(Type from, Type to = null)
        {
            // For a chain C : B : A : object, both GetRecursiveTypes(C, A) and
            // GetRecursiveTypes(C) return [C, B, A]. The stop type is added as the base of the
            // type below it before the stop check runs, and System.Object is never added.
            List<Type> recursive = GetBaseTypes(from, to);
            recursive.Insert(0, from);
            return recursive;
        }

        /// <summary>
        /// Recursively gathers base types between a derived type and a specified stop type.
        /// </summary>
        /// <param name="type">The starting type.</param>
        /// <param name="to">The type at which recursion should stop.</param>
        /// <returns>
        /// A list of all base types from <paramref name="type"/> up to, but not including, <paramref name="to"/>.
        /// </returns>
        private static List<Type> GetBaseTypes(Type type, Type to)
        {
            if (type == to)
            {
                return new List<Type>();
            }
            else if (type.BaseType != typeof(object))
            {
                return Enumerable.Repeat(type.BaseType, 1)
                                 .Concat(GetBaseTypes(type.BaseType, to))
                                 .Distinct()
                                 .ToList();
            }
            return new List<Type>();
        }

        /// <summary>
        /// Finds all types assignable to the given base type in the qualified assemblies.
        /// </summary>
        /// <param name="baseType">The base type to check against.</param>
        /// <returns>
        /// A list of the derived types found.
        /// </returns>
        public static List<Type> IsAssignableFrom(Type baseType)
        {
            // Unlike FindDerivedTypesInAllAssemblies, this does no skip list, no name
            // de-duplication and no error handling. An exception from one assembly ends the whole
            // call.
            List<Type> types = new List<Type>();

            foreach (Assembly item in GetAssemblies())
            {
                List<Type> foundTypes = FindDerivedTypes(item, baseType);
                types.AddRange(foundTypes);
            }
            return types;
        }

        /// <summary>
        /// Only the assembly list is cleared; the type-name, GPC and GetTypeExCached caches keep
        /// their contents.
        /// </summary>
        public static void ClearAssemblyCache()
        {
            _assemblies = null;
        }

        /// <summary>
        /// Loads assemblies from the current AppDomain and registers Ozeki-related ones.
        /// </summary>
        /// <param name="loadedAssemblies">List of assemblies currently loaded in the AppDomain.</param>
        /// <param name="loadedDllPaths">The list in which loaded DLL paths are stored.</param>
        private static void getAssembliesFromCurrentDomain(List<Assembly> loadedAssemblies, List<string> loadedDllPaths)
        {
            foreach (Assembly item in loadedAssemblies)
            {
                registerAssemblyIfQualified(item, loadedDllPaths);
            }
        }

        /// <summary>
        /// Checks and registers the assembly if it matches the known Ozeki dynamic link library patterns.
        /// </summary>
        /// <param name="item">Assembly to evaluate.</param>
        /// <param name="loadedDllPaths">The list in which loaded DLL paths are stored.</param>
        private static void registerAssemblyIfQualified(Assembly item, List<string> loadedDllPaths)
        {
            if (item == null) return;
            try
            {
                if (isQualifiedExtensionAssemblyName(item.ManifestModule.Name))
                {
                    loadedDllPaths.Add(item.Location);
                }
            }
            catch
            {
            }
        }

        public static readonly string[] KnownPrefixes = {
            "App",
            "OzApp",
            "OzekiSDK",
            "Ozeki.Libs",
            "Ozeki.Gui",
            "Ozeki.Ext",
            "Ozeki.Base",
            "Ozeki.Common",
            "Ozeki.Platform",
            "Ozeki.Resources"
        };

        private static bool isQualifiedExtensionAssemblyName(string name)
        {
            // The extension check is case-sensitive, but the prefix check is not.
            // "ozeki.gui.x.dll" qualifies, "Ozeki.Gui.X.DLL" does not, and "Application.dll"
            // qualifies through the "App" prefix.
            if (!name.EndsWith(".dll"))
            {
                return false;
            }

            foreach (var item in KnownPrefixes)
            {
                if (name.ToLower().StartsWith(item.ToLower()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets the qualified assemblies whose names are in the given list.
        /// </summary>
        /// <returns>A list of matching assemblies.</returns>
        public static List<Assembly> GetAssemblies(params string[] assemblyNames)
        {
            // Names must equal the assembly's simple name exactly, with case, and without the
            // ".dll" extension.
            return GetAssemblies().Where(x => assemblyNames.Contains(x.GetName().Name)).ToList();
        }

        public static Type GetClassFromAssembly(string dllPath, string className)
        {
            if (!System.IO.File.Exists(dllPath))
            {
                return null;
            }
            // Only public types are searched, and the first one whose simple Name matches is
            // returned.
            var assembly = Assembly.LoadFrom(dllPath);
            Type[] types = assembly.GetExportedTypes();

            foreach (Type t in types)
            {
                if (t.Name == className)
                {
                    return t;
                }
            }
            return null;
        }

        public static void InvokeMethod(object obj, string methodName, object[] parametersArray, out string runTimeError)
        {
            runTimeError = null;
            try
            {
                var myType = obj.GetType();
                if (myType == null)
                    return;
                // Finds public methods only. A missing method returns with runTimeError still
                // null, so null does not prove the call happened.
                MethodInfo myMethod = myType.GetMethod(methodName);
                if (myMethod == null)
                    return;
                myMethod.Invoke(obj, parametersArray);
            }
            catch (Exception ex)
            {
                // Invoke wraps exceptions thrown by the target, so the inner exception carries the
                // actual error.
                runTimeError = $"Error while calling '{methodName}': {ex.InnerException}";
            }
        }

        public static bool ImplementsInteraface(Type t, Type interfaceType)
        {
            // Matches on simple Name only, so an interface with the same name in any namespace or
            // assembly counts as implemented.
            return t.GetInterfaces().Any(i => i.Name == interfaceType.Name);
        }


        private static ModuleBuilder _assemblyModuleBuilder;

        public static ModuleBuilder AssemblyModuleBuilder()
        {
            if (_assemblyModuleBuilder != null)
            {
                return _assemblyModuleBuilder;
            }
            // Double-checked so the lock is taken only until the module exists. All generated
            // types then share one module, and a repeated type name makes DefineType throw.
            lock (CyneTra.Sync)
            {
                if (_assemblyModuleBuilder != null)
                {
                    return _assemblyModuleBuilder;
                }
                _assemblyModuleBuilder = createDynamicAssembly();
                return _assemblyModuleBuilder;
            }
        }

        private static ModuleBuilder createDynamicAssembly()
        {
            var assemblyName = new AssemblyName("OzekiDynamicAssembly");
            // RunAndCollect lets the runtime unload the generated types once nothing references
            // them.
            _assemblyModuleBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.RunAndCollect).DefineDynamicModule(assemblyName.Name);
            return _assemblyModuleBuilder;
        }

        public static TypeBuilder CreateType(string typeName, Type baseType)
        {
            return AssemblyModuleBuilder().DefineType(typeName, TypeAttributes.Public | TypeAttributes.AutoClass | TypeAttributes.AutoLayout, baseType);
        }

        /// <summary>
        /// For propertyName "Port" this defines field m_Port and methods get_Port and set_Port. The
        /// getter loads this and returns the field; the setter stores argument 1 into the field.
        /// </summary>
        public static PropertyBuilder AddProperty(TypeBuilder tb, Type propertyType, string propertyName, bool virtualProp = false)
        {
            // Define the underlying private field.
            FieldBuilder customerNameBldr = tb.DefineField("m_" + propertyName,
                                                           propertyType,
                                                           FieldAttributes.Private);
            // Define the "PropertyName" property.
            PropertyBuilder custNamePropBldr = tb.DefineProperty(propertyName,
                                                                 PropertyAttributes.HasDefault,
                                                                 propertyType,
                                                                 null);
            // The property "set and get" methods require a special
            // set of attributes.
            MethodAttributes getSetAttr;
            // Virtual without NewSlot makes the accessors override a matching virtual accessor in
            // the base type.
            if (virtualProp)
                getSetAttr = MethodAttributes.Public | MethodAttributes.Virtual | MethodAttributes.HideBySig | MethodAttributes.SpecialName;
            else
                getSetAttr = MethodAttributes.Public | MethodAttributes.HideBySig | MethodAttributes.SpecialName;

            // Define the "get" accessor method.
            MethodBuilder custNameGetPropMthdBldr = tb.DefineMethod("get_" + propertyName,
                                                                    getSetAttr,
                                                                    propertyType,
                                                                    Type.EmptyTypes);
            ILGenerator custNameGetIL = custNameGetPropMthdBldr.GetILGenerator();
            custNameGetIL.Emit(OpCodes.Ldarg_0);
            custNameGetIL.Emit(OpCodes.Ldfld, customerNameBldr);
            custNameGetIL.Emit(OpCodes.Ret);
            // Define the "set" accessor method.
            MethodBuilder custNameSetPropMthdBldr = tb.DefineMethod("set_" + propertyName,
                                                                    getSetAttr,
                                                                    null,
                                                                    new Type[] { propertyType });
            ILGenerator custNameSetIL = custNameSetPropMthdBldr.GetILGenerator();
            custNameSetIL.Emit(OpCodes.Ldarg_0);
            custNameSetIL.Emit(OpCodes.Ldarg_1);
            custNameSetIL.Emit(OpCodes.Stfld, customerNameBldr);
            custNameSetIL.Emit(OpCodes.Ret);
            // Last, we must map the two methods created above to our PropertyBuilder 
            // to their corresponding behaviors, "get" and "set" respectively. 
            custNamePropBldr.SetGetMethod(custNameGetPropMthdBldr);
            custNamePropBldr.SetSetMethod(custNameSetPropMthdBldr);
            return custNamePropBldr;
        }

        public static void AddAttribute(PropertyBuilder property, Type attributeType, object[] constructorArgs = null)
        {
            var attributeBuilder = CreateAttribute(attributeType, constructorArgs);
            property.SetCustomAttribute(attributeBuilder);
        }

        public static void AddAttribute(TypeBuilder typeBuilder, Type attributeType, object[] constructorArgs = null)
        {
            var attributeBuilder = CreateAttribute(attributeType, constructorArgs);
            typeBuilder.SetCustomAttribute(attributeBuilder);
        }

        public static CustomAttributeBuilder CreateAttribute(Type attributeType, object[] constructorArgs = null)
        {
            Type[] argsTypes = null;
            if (constructorArgs != null)
            {
                List<Type> typess = new List<Type>();
                foreach (var item in constructorArgs)
                {
                    // The constructor is picked by the runtime type of each argument, so a null
                    // entry throws here. An empty or null array selects the parameterless
                    // constructor.
                    Type ty = item.GetType();
                    typess.Add(ty);
                }
                argsTypes = typess.ToArray();
            }

            if (constructorArgs == null)
            {
                constructorArgs = new object[0];
            }
            if (argsTypes == null)
            {
                argsTypes = Type.EmptyTypes;
            }
            // GetConstructor returns null when no constructor matches the argument types, and the
            // builder then throws.
            CustomAttributeBuilder attrBuilderPrimaryKey =
                    new CustomAttributeBuilder(attributeType.GetConstructor(argsTypes), constructorArgs);
            return attrBuilderPrimaryKey;
        }

        public static Type FinalizeType(TypeBuilder tb)
        {
            // After this the TypeBuilder can no longer be changed; only the returned Type is
            // usable.
            return tb.CreateType();
        }

        public static ConcurrentDictionary<string, Type> cachedTypes;

        private static Dictionary<string, Type> _alltypesByFullName = new Dictionary<string, Type>();
        private static Dictionary<string, Type> _alltypesByName = new Dictionary<string, Type>();
        private static volatile bool _alltypesCached = false;

        /// <summary>
        /// Discovers and caches all Ozeki-related types from Ozeki-related assemblies.
        /// </summary>
        private static void cacheAllOzekiTypes()
        {
            if (_alltypesCached)
            {
                return;
            }
            lock (_alltypesByFullName)
            {
                if (_alltypesCached)
                {
                    return;
                }
                // The flag is set once and never cleared, so assemblies loaded after the first
                // lookup are never indexed. ReloadAssemblies and ClearAssemblyCache do not reset
                // it.
                // Only already-loaded assemblies whose FullName starts with "Oz" (case-sensitive)
                // are indexed. This is a different set from GetAssemblies, which also loads files
                // from the base directory.
                var assemblies = GetAssembliesWithPrefix("Oz");
                foreach (var ass in assemblies)
                {
                    cacheAllOzekiTypesInAssembly(ass);
                }
                _alltypesCached = true;
            }
        }

        private static void cacheAllOzekiTypesInAssembly(Assembly ass)
        {
            Type[] types = GetTypesFromAssembly(ass);
            if (types != null)
            {
                foreach (var t in types)
                {
                    try
                    {
                        // The first type seen for each FullName and each simple Name wins, and
                        // later duplicates are ignored. ContainsKey throws on a null FullName; the
                        // catch skips such types.
                        if (!_alltypesByFullName.ContainsKey(t.FullName))
                        {
                            _alltypesByFullName.Add(t.FullName, t);
                        }
                        if (!_alltypesByName.ContainsKey(t.Name))
                        {
                            _alltypesByName.Add(t.Name, t);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        public static Type FindTypeByNameCached(string name)
        {
            cacheAllOzekiTypes();
            if (_alltypesByFullName.ContainsKey(name))
            {
                return _alltypesByFullName[name];
            }
            else
            {
                // Fallback when the exact full-name key is missing, e.g. an assembly-qualified
                // name.
                string stripedName = getSimpleTypeName(name);

                if (_alltypesByName.ContainsKey(stripedName))
                {
                    return _alltypesByName[stripedName];
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Cuts at the first comma, then drops text up to the last dot. For example, "Ozeki.Foo,
        /// Ozeki.Common" becomes "Foo". A name without a comma, or starting with one, comes back
        /// unchanged.
        /// </summary>
        private static string getSimpleTypeName(string name)
        {
            var indexOfComma = name.IndexOf(',');
            if (indexOfComma > 0)
            {
                string shorter = name.Substring(0, indexOfComma);
                var indexOfDot = shorter.LastIndexOf('.');
                if (indexOfDot > 0)
                {
                    return shorter.Substring(indexOfDot + 1);
                }
                else
                {
                    return shorter;
                }
            }
            else
            {
                return name;
            }
        }

        public static Type FindTypeByName(string name)
        {
            foreach (Assembly ass in GetAssemblies())
            {
                Type found = GetTypesFromAssembly(ass).FirstOrDefault(x => x.Name == name);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        public static void ReloadAssemblies()
        {
            // Same effect as ClearAssemblyCache: the next GetAssemblies call rebuilds the list.
            _assemblies = null;
        }

        private static List<Assembly> _assemblies; // cache

        /// <summary>
        /// Gets all loaded assemblies that belong to Ozeki or its add-ons.
        /// Uses caching to avoid reloading and parsing assemblies on every call.
        /// </summary>
        /// <returns>A list of qualified assemblies.</returns>
        public static List<Assembly> GetAssemblies()
        {
            try
            {
                if (_assemblies != null)
                {
                    return _assemblies;
                }

                List<string> loadedDllPaths = new List<string>();

                var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();

                string[] referencedPaths = determineReferencedPaths();

                List<Assembly> ozekiAssemblyList = new List<Assembly>();

                // Fills loadedDllPaths so files already loaded from the base directory are not
                // loaded a second time. The path comparison below ignores case.
                getAssembliesFromCurrentDomain(loadedAssemblies, loadedDllPaths);

                // Order matters for Distinct below: it keeps the first occurrence per FullName.
                // The host's own assembly therefore comes first, then loaded qualified assemblies,
                // then ones loaded from disk.
                addMainAssemblyToOzekiAssemblyList(loadedAssemblies, ozekiAssemblyList);

                addLoadedExtensionsAndAppsToOzekiAssemblyList(loadedAssemblies, ozekiAssemblyList);

                loadUnloadedOzekiAssemblies(referencedPaths, loadedDllPaths, ozekiAssemblyList);

                // The cached list is handed out by reference to every caller, so changing it
                // changes the cache.
                _assemblies = ozekiAssemblyList.Distinct(new AssemblyComparer()).ToList();
                return _assemblies;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        public static List<Assembly> GetAssembliesWithPrefix(string prefix)
        {
            try
            {
                var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies().ToList();
                List<Assembly> ret = new List<Assembly>();
                foreach (var item in loadedAssemblies)
                {
                    // Case-sensitive prefix match on the full display name.
                    if (item.FullName.StartsWith(prefix))
                    {
                        ret.Add(item);
                    }
                }
                return ret;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message + " " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Determines the file paths found in the application's base directory.
        /// </summary>
        /// <remarks>
        /// On Android and iOS, no paths are returned.
        /// </remarks>
        /// <returns>
        /// An array of file paths in the base directory of <see cref="AppDomain.CurrentDomain"/>.
        /// </returns>
        private static string[] determineReferencedPaths()
        {
            // On Android and iOS no files are probed, so only already-loaded assemblies are used.
            if (CyneTraWindows.IsRunningOnAndroid() || CyneTraWindows.IsRunningOniOS())
            {
                return new string[] { };
            }
            else
            {
                try
                {
                    return System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory);
                }
                catch
                {
                    // ignored
                }
            }

            return new string[] { };
        }

        /// <summary>
        /// Adds the main Ozeki assembly to the Ozeki assembly list if it exists in the loaded assemblies.
        /// </summary>
        /// <param name="loadedAssemblies">List of all loaded assemblies.</param>
        /// <param name="ozekiAssemblyList">List to which the Ozeki assembly should be added.</param>
        private static void addMainAssemblyToOzekiAssemblyList(List<Assembly> loadedAssemblies, List<Assembly> ozekiAssemblyList)
        {
            // The main assembly is matched on module file name, with ".vshost" removed from the
            // domain name; only the first match is added.
            var ozekiAssemblyName = AppDomain.CurrentDomain.FriendlyName.Replace(".vshost", string.Empty);
            foreach (var item in loadedAssemblies)
            {
                if (item == null)
                    continue;
                if (item.ManifestModule.Name == ozekiAssemblyName)
                {
                    ozekiAssemblyList.Add(item);
                    return;
                }
            }
            // Started by the starter, the domain is named after the starter: the program's main
            // assembly is then the one that holds the kernel.
            ozekiAssemblyList.Add(typeof(OzReflection).Assembly);
        }

        /// <summary>
        /// Adds already loaded extensions and applications assemblies to the Ozeki assembly list.
        /// </summary>
        /// <param name="loadedAssemblies">List of all loaded assemblies.</param>
        /// <param name="ozekiAssemblyList">List to which qualified extensions and applications should be added.</param>
        private static void addLoadedExtensionsAndAppsToOzekiAssemblyList(List<Assembly> loadedAssemblies, List<Assembly> ozekiAssemblyList)
        {
            foreach (Assembly item in loadedAssemblies)
            {
                if (item == null) continue;

                if (isQualifiedExtensionAssemblyName(item.ManifestModule.Name))
                {
                    ozekiAssemblyList.Add(item);
                }
                else
                {
                    // Falls back to ScopeName when the module file name does not qualify.
                    if (isQualifiedExtensionAssemblyName(item.ManifestModule.ScopeName))
                    {
                        ozekiAssemblyList.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Loads and adds unloaded Ozeki extensions and applications assemblies to the Ozeki assembly list.
        /// </summary>
        /// <param name="referencedPaths">List of file paths in the application's base directory.</param>
        /// <param name="loadedDllPaths">List of paths of already loaded Ozeki dynamic link libraries.</param>
        /// <param name="ozekiAssemblyList">List to which loaded Ozeki-related assemblies should be added.</param>
        private static void loadUnloadedOzekiAssemblies(string[] referencedPaths, List<string> loadedDllPaths, List<Assembly> ozekiAssemblyList)
        {
            foreach (var item in referencedPaths.Where(r => !loadedDllPaths.Contains(r, StringComparer.InvariantCultureIgnoreCase)).ToList())
            {
                var ass = loadAssembly(item);
                if (ass != null)
                {
                    ozekiAssemblyList.Add(ass);
                }
            }
        }

        /// <summary>
        /// Attempts to load an assembly from the specified file path.
        /// </summary>
        /// <param name="item">File path of the assembly to be loaded.</param>
        /// <returns>
        /// The loaded assembly if successful; <c>null</c> if the file path is invalid or the assembly cannot be loaded.
        /// </returns>
        private static Assembly loadAssembly(string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return null;
            }

            var file = new FileInfo(item);
            string name = file.Name;
            // The lowercased name is what passes the ".dll" test here, so files with an upper-case
            // extension still qualify. Any file whose name contains "cef" is skipped.
            name = name.ToLower();

            if (isQualifiedExtensionAssemblyName(name) && !name.Contains("cef"))
            {
                try
                {
                    // Compares each loaded module name against the lowercased file name, and
                    // returns the loaded instance instead of loading the file again.
                    if (IsAssemblyLoaded(name, out var loadedAssembly))
                    {
                        return loadedAssembly;
                    }
                    // Assemblies loaded into the default context cannot be unloaded. Any load
                    // failure is swallowed, and the file is left out of the list.
                    return System.Runtime.Loader.AssemblyLoadContext.Default.LoadFromAssemblyPath(item);
                }
                catch (Exception)
                {
                    // ignored
                }
                return null;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Checks whether an assembly with the specified name is already loaded.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly to check.</param>
        /// <param name="a">Output parameter that returns the loaded assembly if found.</param>
        /// <returns>
        /// <c>true</c> if the assembly is already loaded; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAssemblyLoaded(string assemblyName, out Assembly a)
        {
            // Compares module file names including the extension. The overload below instead
            // compares simple names, and only among GetAssemblies.
            foreach (Assembly item in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (item.ManifestModule.Name != assemblyName)
                {
                    continue;
                }

                a = item;
                return true;
            }
            a = null;
            return false;
        }

        /// <summary>
        /// Checks whether an assembly with the specified name has been loaded.
        /// </summary>
        /// <param name="assemblyName">Name of the assembly to check.</param>
        /// <returns>
        /// <c>true</c> if the assembly is already loaded; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsAssemblyLoaded(string assemblyName)
        {
            foreach (Assembly item in OzReflection.GetAssemblies())
            {
                if (item.GetName().Name == assemblyName)
                {
                    return true;
                }
            }
            return false;
        }

        private class AssemblyComparer : IEqualityComparer<Assembly>
        {
            public bool Equals(Assembly x, Assembly y)
            {
                // A null is never equal to anything, not even another null.
                if (x == null || y == null)
                {
                    return false;
                }
                else
                {
                    return x.FullName == y.FullName;
                }
            }

            public int GetHashCode(Assembly obj)
            {
                if (obj == null)
                {
                    return 0;
                }
                return obj.FullName.GetHashCode();
            }
        }

        /// <summary>
        /// Attempts to resolve a Type object using its full name across all loaded assemblies.
        /// </summary>
        /// <param name="fullTypeName">The full name of the type (including namespace).</param>
        /// <returns>
        /// The matching <see cref="Type"/>, or <c>null</c> if not found.
        /// </returns>
        public static Type GetTypeEx(string fullTypeName)
        {
            // Without an assembly qualifier this only searches the calling assembly and the core
            // library, so the loop below covers everything else.
            Type type = Type.GetType(fullTypeName);
            if (type != null)
            {
                return type;
            }
            // Each assembly is tried with the name as given, then prefixed with the assembly's
            // simple name, then prefixed with "Ozeki.". For "Foo.Bar" in "Ozeki.Ext.X" that means
            // "Foo.Bar", "Ozeki.Ext.X.Foo.Bar", then "Ozeki.Foo.Bar". The first assembly with any
            // hit wins.
            foreach (Assembly asse in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asse.GetType(fullTypeName);
                if (type == null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(asse.GetName().Name).Append(".").Append(fullTypeName);
                    type = asse.GetType(sb.ToString());
                    if (type == null)
                    {
                        type = asse.GetType("Ozeki." + fullTypeName);
                    }
                }
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Attempts to resolve a Type object using its full name across all loaded assemblies.
        /// </summary>
        /// <param name="fullTypeName">The full name of the type (including namespace).</param>
        /// <returns>
        /// The matching <see cref="Type"/>, or <c>null</c> if not found.
        /// </returns>
        public static Type GetTypeExCached(string fullTypeName)
        {
            if (cachedTypes == null)
            {
                cachedTypes = new ConcurrentDictionary<string, Type>();
            }
            if (cachedTypes.TryGetValue(fullTypeName, out var type) == false)
            {
                type = GetTypeEx(fullTypeName);
                // Only hits are cached, so a name that is not found is searched again on every
                // call.
                if (type != null)
                {
                    cachedTypes.TryAdd(fullTypeName, type);
                }
                return type;
            }
            else
            {
                return type;
            }
        }

        #region GPC cache
        private static Type[] _inputgpctypes;
        private static Type[] _displaygpctypes;
        private static Dictionary<string, Type> _inputgpctypesbyname;
        private static Dictionary<string, Type> _displaygpctypesbyname;
        private static object gpcCachBuilder = new object();
        private static bool _gpcCacheBuilt = false;

        public static Type[] GetInputGPCTypes()
        {
            buildGPCCache();
            return _inputgpctypes;
        }

        public static Type GetInputGPCTypeByName(string name)
        {
            buildGPCCache();
            // An unknown name throws KeyNotFoundException rather than returning null.
            return _inputgpctypesbyname[name];
        }

        public static Type[] GetDisplayGPCTypes()
        {
            buildGPCCache();
            return _displaygpctypes;
        }

        public static Type GetDispalyGPCTypeByName(string name)
        {
            buildGPCCache();
            // An unknown name throws KeyNotFoundException rather than returning null.
            return _displaygpctypesbyname[name];
        }

        private static void buildGPCCache()
        {
            if (_gpcCacheBuilt)
            {
                return;
            }

            // Double-checked so later calls skip the lock. The built flag is set only after both
            // arrays are filled.
            lock (gpcCachBuilder)
            {

                if (_gpcCacheBuilt)
                {
                    return;
                }

                if (_inputgpctypesbyname != null && _inputgpctypesbyname.Count > 0)
                {
                    return;
                }

                _inputgpctypesbyname = new Dictionary<string, Type>();
                _displaygpctypesbyname = new Dictionary<string, Type>();

                List<Type> inputTypes = new List<Type>();
                List<Type> displayTypes = new List<Type>();

                Type[] gpcTypes = FindDerivedTypesInAllAssemblies(typeof(OzGPC));
                foreach (var gpcType in gpcTypes)
                {
                    // A type can land in both the input and display sets. Because removeAbstract
                    // is left false, abstract OzGPC subclasses are candidates too.
                    addTypeToCache(gpcType, displayTypes, inputTypes);
                }

                _inputgpctypes = inputTypes.ToArray();
                _displaygpctypes = displayTypes.ToArray();

                _gpcCacheBuilt = true;
            }
        }

        private static void addTypeToCache(Type gpcType, List<Type> displays, List<Type> inputs)
        {
            try
            {
                string typeName;
                // The lookup key is the OzA_NiceTypeName text when present and non-empty,
                // otherwise the type's Name.
                OzA_NiceTypeName niceName = GetCustomAttribute<OzA_NiceTypeName>(gpcType);
                if (niceName == null || string.IsNullOrEmpty(niceName.Name))
                {
                    typeName = gpcType.Name;
                }
                else
                {
                    typeName = niceName.Name;
                }

                object Selectable = GetCustomAttribute<OzA_SelectableInput>(gpcType);
                if (Selectable != null)
                {
                    // The type goes into the list before the dictionary Add. If another type
                    // already took this display name, Add throws and the catch leaves this type in
                    // the input list but missing from the name lookup. Its display registration is
                    // then skipped as well.
                    inputs.Add(gpcType);
                    _inputgpctypesbyname.Add(typeName, gpcType);
                }

                Selectable = GetCustomAttribute<OzA_SelectableDisplay>(gpcType);
                if (Selectable != null)
                {
                    displays.Add(gpcType);
                    _displaygpctypesbyname.Add(typeName, gpcType);
                }
            }
            catch
            {
                //ignored
            }
        }
        #endregion
    }
}
