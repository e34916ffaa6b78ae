/*
 * Generates runtime types from an entity description: a public type named Ozeki plus the
 * description's type name, with a public default constructor and one property per described
 * property. All types share one run-only dynamic assembly and module, created on first use.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;

namespace Ozeki
{
    public class OzTypeBuilder
    {
        private AssemblyBuilder assemblyBuilder;
        private ModuleBuilder moduleBuilder;

        public Type  CreateType(OzEntityDescription desc)
        {
            createAssemblyBuilder();
            // Every type goes into the shared module, so building a second description with a type
            // name that was already built makes DefineType throw.
            TypeBuilder typeBuilder = moduleBuilder.DefineType("Ozeki."+desc.TypeName, TypeAttributes.Public);
            ConstructorBuilder constructor = typeBuilder.DefineDefaultConstructor(MethodAttributes.Public);

            foreach (OzPropertyDesc prop in desc.Properties)
            {
                createProperty(typeBuilder, prop);
            }

            return typeBuilder.CreateType();
        }

        private void createProperty(TypeBuilder typeBuilder, OzPropertyDesc prop)
        {
            PropertyBuilder propertyBuilder = typeBuilder.DefineProperty(prop.Info.Name, prop.Info.Attributes, prop.Info.PropertyType, null);
        }

        private void createAssemblyBuilder()
        {
            if (assemblyBuilder != null)
                return;

            AssemblyName assemblyName = new AssemblyName("OzekiDynamic");
            assemblyBuilder = AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
            moduleBuilder = assemblyBuilder.DefineDynamicModule("OzekiModule");
        }
    }
}
