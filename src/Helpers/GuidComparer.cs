/*
 * Compares and hashes Guids by reading their 16 bytes through pointers as four 32-bit integers.
 * Two Guids are equal only when all four words match, and the hash XORs the four words together.
 */
using System;
using System.Collections.Generic;

namespace Brarovo.Front.Api.BoiteNoire.Helpers
{
  public sealed class GuidComparer : IEqualityComparer<Guid>
  {
    public static readonly IEqualityComparer<Guid> Default = new GuidComparer();
    public bool Equals(Guid x, Guid y)
    {
      unsafe
      {
        var p1 = (int*)&x;
        var p2 = (int*)&y;
        return *(p1 + 3) == *(p2 + 3)
               && *(p1 + 2) == *(p2 + 2)
               && *(p1 + 1) == *(p2 + 1)
               && *p1 == *p2;
      }
    }

    public int GetHashCode(Guid obj)
    {
      unsafe
      {
        var p = (int*)&obj;
        return *p ^ *(p + 1) ^ *(p + 2) ^ *(p + 3);
      }
    }
  }
}
