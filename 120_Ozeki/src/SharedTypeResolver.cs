/*
 * Lets DataContractSerializer write and read types by their .NET identity. TryResolveType names
 * each type by its full name and assembly name, and ResolveName loads a type back from such a
 * pair. The instance remembers the last type it resolved while writing and returns it for names in
 * the standard data-contract schema namespace, so that path depends on this same resolver having
 * written a type first.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Ozeki
{
    public class SharedTypeResolver : DataContractResolver
    {
        Type mostRecentResolvedType;

        public override Type ResolveName(string typeName, string typeNamespace, Type declaredType, DataContractResolver knownTypeResolver)
        {
            if (typeNamespace.StartsWith(@"http://schemas.datacontract.org"))
            {
                return mostRecentResolvedType;
            }
            else
            {
                Type resolvedType = Type.GetType(typeName + ", " + typeNamespace);
                // A type loaded by name is used only if it can be assigned to the declared type.
                // Otherwise the known-type resolver decides.
                if (resolvedType != null && declaredType.GetTypeInfo().IsAssignableFrom(resolvedType.GetTypeInfo()))
                {
                    return resolvedType;
                }
                return knownTypeResolver.ResolveName(typeName, typeNamespace, declaredType, null);
            }
        }

        public override bool TryResolveType(Type dataContractType, Type declaredType, DataContractResolver knownTypeResolver, out XmlDictionaryString typeName, out XmlDictionaryString typeNamespace)
        {
            this.mostRecentResolvedType = dataContractType;
            XmlDictionary dictionary = new XmlDictionary();
            typeName = dictionary.Add(dataContractType.FullName);
            typeNamespace = dictionary.Add(dataContractType.GetTypeInfo().Assembly.FullName);
            return true;
        }
    }
}
