/*
 * Resolves a serialized type by loading the assembly named in the stream and looking up the type
 * name in it, through one shared instance.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;

namespace Brarovo.Front.Api.BoiteNoire.Helpers
{
  internal sealed class CustomSerializationBinder : SerializationBinder
  {
    public static readonly SerializationBinder Instance = new CustomSerializationBinder();

    private CustomSerializationBinder()
    {
    }

    public override Type BindToType(string assemblyName, string typeName)
    {
      return Assembly.Load(assemblyName).GetType(typeName);
    }
  }
}
