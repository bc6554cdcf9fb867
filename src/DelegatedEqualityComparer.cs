/*
 * Equality comparer that compares objects by a key taken from each of them, using the key type's
 * default comparer.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.BoiteNoire
{
	public sealed class DelegatedEqualityComparer<TObject, TValue> : IEqualityComparer<TObject>
	{
		static readonly IEqualityComparer<TValue> DelegatedComparer = EqualityComparer<TValue>.Default;
		readonly Func<TObject, TValue> compareFunction;

		public DelegatedEqualityComparer(Func<TObject, TValue> getValue)
		{
			if (getValue == null)
			{
				throw new ArgumentNullException("getValue");
			}

			compareFunction = getValue;
		}

		public bool Equals(TObject x, TObject y)
		{
			// For example, with a key of p => p.Id, two objects with equal Id values are equal and
			// hash alike.
			return DelegatedComparer.Equals(compareFunction.Invoke(x), compareFunction.Invoke(y));
		}

		public int GetHashCode(TObject obj)
		{
			return DelegatedComparer.GetHashCode(compareFunction.Invoke(obj));
		}
	}
}
