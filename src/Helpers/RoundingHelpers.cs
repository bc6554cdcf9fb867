/*
 * Computes the adjustment that brings a cash payment to a multiple of 0.05, and checks whether a
 * cash sum already is such a multiple.
 */
using System;
using System.Linq;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.BoiteNoire.Helpers
{
  internal static class RoundingHelpers
  {
    public static decimal CalculateBelgianRounding(IOrder order)
    {
      if (order == null)
      {
        throw new ArgumentNullException("order");
      }

      if (order.Payments.Any(x => x.Type.Kind == Data.Payments.PaymentTypeKind.Card))
      {
        return 0;
      }

      var cashes = order.Payments.Where(x => !x.IsPrepay && x.Type.Kind == Data.Payments.PaymentTypeKind.Cash).ToList();
      if (cashes.Count == 0)
      {
        return 0;
      }

      // The cash due is the order total less all payments other than the selected non-prepay cash
      // ones.
      var cash = order.ResultSum - order.Payments.Except(cashes).Sum(x => x.Sum);
      if (cash <= MaxCashSumWithoutRounding)
      {
        return 0;
      }

      // Example: 12.37 / 0.05 = 247.4, which floors to 247 and gives 12.35 with remainder 0.02, so
      // -0.02 is returned; 12.38 leaves 0.03 and returns +0.02 to reach 12.40.
      var roundedDown = decimal.Floor(cash / CashSumMultiplicityStep) * CashSumMultiplicityStep;
      var remainder = cash - roundedDown;
      switch (remainder)
      {
        case 0.01m:
        case 0.02m:
          return -remainder;

        case 0.03m:
        case 0.04m:
          return CashSumMultiplicityStep - remainder;

        // A remainder of zero, or one with finer fractions such as 0.015, gets no adjustment.
        default:
          return 0;
      }
    }

    public static bool IsCorrectlyRoundedCashPayment(decimal cashSum)
    {
      // Sums up to 0.04 pass as they are. Otherwise the truncated quotient times 0.05 must give
      // back the sum: for 12.37 it gives 12.35, so the check fails.
      return (cashSum <= MaxCashSumWithoutRounding)
             || (cashSum == (int)(cashSum / CashSumMultiplicityStep) * CashSumMultiplicityStep);
    }

    private const decimal MaxCashSumWithoutRounding = 0.04m;
    public const decimal CashSumMultiplicityStep = 0.05m;
  }
}
