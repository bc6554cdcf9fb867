/*
 * Reads an order's terminal, tables and items. The helpers tell whether another terminal last
 * changed the order, return its first table's section, format its table numbers, and list the
 * products of its live items and modifiers. GetNotDeletedProducts is an iterator, so its null
 * check and any failure on an unknown item kind happen during enumeration, not at the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.BoiteNoire.Helpers;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization.Sections;

namespace Brarovo.Front.Api.BoiteNoire.Extensions
{
    internal static class OrderExtensions
    {
        public static bool LastChangedByOtherTerminal(this IOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // Compares against the terminal id exposed by RestaurantHelpers, so the result depends
            // on which terminal runs this code.
            return RestaurantHelpers.Terminal.Id != order.LastChangedTerminalId;
        }

        public static IRestaurantSection GetFirstSectionOrDefault(this IOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // Null when the order has no tables; only the first table's section is used.
            var firstTable = order.Tables.FirstOrDefault();
            return firstTable?.RestaurantSection;
        }

        public static string GetTableNumbers(this IOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));

            // Table numbers are joined in order with a comma and space, e.g. tables 3 and 5 give
            // "3, 5". An order with no tables gives an empty string.
            return string.Join(", ", order.Tables.Select(table => table.Number));
        }

        public static IEnumerable<IProduct> GetNotDeletedProducts(this IOrder order)
        {
            if (order == null)
                throw new ArgumentNullException(nameof(order));
            
            // Deleted items are dropped before the type switch, so they never reach the default
            // branch.
            foreach (var orderItem in order.Items.Where(item => !item.Deleted))
            {
                switch (orderItem)
                {
                    default:
                        throw new ArgumentOutOfRangeException("item");
                    // Compound items yield, in this order: their live common modifiers, the
                    // primary component's product and its live modifiers, then the secondary
                    // component's product and modifiers when a secondary exists.
                    case IOrderCompoundItem compoundItem:
                    {
                        foreach (var modifier in compoundItem.CommonModifiers.Where(m => !m.Deleted))
                            yield return modifier.Product;
                        yield return compoundItem.PrimaryComponent.Product;
                        foreach (var modifier in compoundItem.PrimaryComponent.Modifiers.Where(m => !m.Deleted))
                            yield return modifier.Product;
                        if (compoundItem.SecondaryComponent == null)
                            break;
                        yield return compoundItem.SecondaryComponent.Product;
                        foreach (var modifier in compoundItem.SecondaryComponent.Modifiers.Where(m => !m.Deleted))
                            yield return modifier.Product;
                        break;
                    }
                    case IOrderProductItem productItem:
                        yield return productItem.Product;
                        foreach (var modifier in productItem.AssignedModifiers.Where(m => !m.Deleted))
                            yield return modifier.Product;
                        break;
                    case IOrderServiceItem serviceItem:
                        yield return serviceItem.Service;
                        break;
                }
            }
        }
    }
}
