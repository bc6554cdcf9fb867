/*
 * Prepares FDM.Client payment lines. One helper appends a balancing line of type Other. Normalize
 * merges cash lines and orders all lines by payment-type priority. Normalize is lazy: its
 * grouping, merging and sorting run when the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FDM.Client;
using Brarovo.Front.Api.BoiteNoire.Resources;

namespace Brarovo.Front.Api.BoiteNoire.Extensions
{
    internal static class PaymentLineExtensions
    {
        public static void AddRoundingPayment(this List<PaymentLine> payments, IEnumerable<ProductLine> products)
        {
            if (payments == null)
                throw new ArgumentNullException(nameof(payments));
            if (products == null)
                throw new ArgumentNullException(nameof(products));

            // The net selling price is each product's SellingPrice minus the sum of its discounts;
            // e.g. a 10.00 line with a 0.50 discount counts as 9.50.
            var sellingPrice = products.Sum(line => line.SellingPrice - line.Discounts.Sum(discountLine => discountLine.DiscountAmount));
            // Paid total minus net price, so overpayment gives a positive amount: paying 10.00 for
            // 9.50 gives 0.50. An exact payment still adds a line of 0.
            var roundingAmount = payments.Sum(line => line.PayAmount) - sellingPrice;

            payments.Add(new PaymentLine(BoiteNoire.OtherPaymentType.Id,
                LocalResources.RoundingPaymentName, PaymentTypes.Other,
                1, roundingAmount));
        }

        public static IEnumerable<PaymentLine> Normalize(this IEnumerable<PaymentLine> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Only lines of type Cash are merged; CashAutomation and all other types pass through
            // unchanged. OrderBy keeps the original order among lines of equal priority.
            return source
                .GroupBy(payment => payment.PaymentType)
                .SelectMany(group =>
                {
                    if (group.Key != PaymentTypes.Cash)
                        return group;
                    return MergeCashPayments(group);
                })
                .OrderBy(paymentLine => paymentLine, PaymentLineByTypeComparer.Instance);
        }

        private static IEnumerable<PaymentLine> MergeCashPayments(IEnumerable<PaymentLine> source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            var sourceList = source.ToList();
            // A single cash line is returned as is; GroupBy never yields an empty group, so First
            // is reached only with two or more lines.
            if (sourceList.Count == 1)
                return sourceList;

            var first = sourceList.First();
            // The merged line takes its id, name and quantity from the first cash line and sums
            // the amounts, e.g. cash lines of 5 and 3 become one cash line of 8.
            return new[]
            {
                new PaymentLine(first.PaymentId, first.PaymentName, first.PaymentType, first.Quantity,
                    sourceList.Sum(p => p.PayAmount))
            };
        }

        private sealed class PaymentLineByTypeComparer : IComparer<PaymentLine>
        {
            private PaymentLineByTypeComparer()
            {
            }

            /// <summary>
            /// Vouchers sort first, then Other, then cash, then EFT, and every remaining type last.
            /// </summary>
            private static int GetPaymentTypePriority(PaymentTypes paymentType)
            {
                switch (paymentType)
                {
                    case PaymentTypes.LuncheonVoucher:
                    case PaymentTypes.SupplierVoucher:
                    case PaymentTypes.Voucher:
                        return 1;
                    case PaymentTypes.Other:
                        return 2;
                    case PaymentTypes.Cash:
                    case PaymentTypes.CashAutomation:
                        return 3;
                    case PaymentTypes.EFT:
                        return 4;
                    default:
                        return 5;
                }
            }
            
            public static IComparer<PaymentLine> Instance { get; } = new PaymentLineByTypeComparer();

            public int Compare(PaymentLine x, PaymentLine y)
            {
                if (ReferenceEquals(x, y))
                    return 0;
                // A null line sorts before any non-null line.
                if (ReferenceEquals(null, y))
                    return 1;
                if (ReferenceEquals(null, x))
                    return -1;

                var xPriority = GetPaymentTypePriority(x.PaymentType);
                var yPriority = GetPaymentTypePriority(y.PaymentType);
                return xPriority.CompareTo(yPriority);
            }
        }
    }
}
