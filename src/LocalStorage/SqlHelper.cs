/*
 * Maps CLR types to SqlDbType values for building column definitions; OrderStorage uses it when it
 * adds a missing column to the Orders table. A static constructor fills a fixed table once, and
 * GetDbType unwraps Nullable<T> before the lookup.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Diagnostics.CodeAnalysis;

namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
    static class SqlHelper
    {
        static readonly Dictionary<Type, SqlDbType> TypeMap;

         static SqlHelper()
         {
             TypeMap = new Dictionary<Type, SqlDbType>();
             TypeMap[typeof(string)] = SqlDbType.NText;
             TypeMap[typeof(char[])] = SqlDbType.NText;
             TypeMap[typeof(byte)] = SqlDbType.TinyInt;
             TypeMap[typeof(short)] = SqlDbType.SmallInt;
             TypeMap[typeof(int)] = SqlDbType.Int;
             TypeMap[typeof(long)] = SqlDbType.BigInt;
             TypeMap[typeof(byte[])] = SqlDbType.Image;
             TypeMap[typeof(bool)] = SqlDbType.Bit;
             TypeMap[typeof(DateTime)] = SqlDbType.DateTime2;
             TypeMap[typeof(DateTimeOffset)] = SqlDbType.DateTimeOffset;
             TypeMap[typeof(decimal)] = SqlDbType.Money;
             TypeMap[typeof(float)] = SqlDbType.Real;
             TypeMap[typeof(double)] = SqlDbType.Float;
             TypeMap[typeof(TimeSpan)] = SqlDbType.Time;
        }

        public static SqlDbType GetDbType(Type clrType)
        {
            // int? becomes int and maps to Int; for a non-nullable type GetUnderlyingType returns
            // null, so the type is kept as it is.
            clrType = Nullable.GetUnderlyingType(clrType) ?? clrType;

            if (TypeMap.ContainsKey(clrType))
            {
                return TypeMap[clrType];
            }
            else
            {
                // Types without an entry, such as Guid or enums, throw instead of falling back to
                // a default.
                throw new ArgumentException(clrType.FullName + " is not a supported .NET class");
            }
        }
    }
}
