/*
 * Supplies the header content of bill cheques for orders that are not delivery orders. The
 * constructor subscribes both handlers, and Dispose removes them together. Before billing,
 * OnBeforeOrderBill fetches data through the injected delegate and caches it with the order id; if
 * no data comes back it cancels. OnBillChequePrinting then uses that cached data once, or fetches
 * again, and wraps the generated receipt elements in a justify element.
 */
using System;
using System.Reactive.Disposables;
using System.Xml.Linq;
using Brarovo.Front.Api.BoiteNoire.Extensions;
using Brarovo.Front.Api.BoiteNoire.LocalStorage;
using Brarovo.Front.Api.BoiteNoire.Resources;
using Brarovo.Front.Api.Data.Orders;

namespace Brarovo.Front.Api.BoiteNoire
{
    public sealed class BillChequePrintingHandler : IDisposable
    {
        private readonly Func<Guid, BillChequeData> tryGetBillChequeData;
        private readonly IDisposable subscription;
        /// <summary>
        /// Set only by OnBeforeOrderBill and cleared by the first matching print; null means
        /// nothing is cached.
        /// </summary>
        private BillChequeData cachedBillChequeData;
        private Guid cachedOrderId;

        public BillChequePrintingHandler(Func<Guid, BillChequeData> tryGetBillChequeData)
        {
            if (tryGetBillChequeData == null)
            {
                throw new ArgumentNullException(nameof(tryGetBillChequeData));
            }

            this.tryGetBillChequeData = tryGetBillChequeData;

            var disposable = new CompositeDisposable();
            disposable.Add(PluginContext.Notifications.BillChequePrinting.Subscribe(OnBillChequePrinting));
            disposable.Add(PluginContext.Notifications.BeforeOrderBill.Subscribe(OnBeforeOrderBill));
            subscription = disposable;
        }

        public void Dispose()
        {
            subscription.Dispose();
        }

        private void OnBeforeOrderBill((IOrder, Data.Security.IUser, IOperationService, UI.IViewManager) x)
        {
            // Cleared first, so a delivery order or a failed fetch never leaves a previous order's
            // data behind.
            cachedBillChequeData = null;
            if (x.Item1 is IDeliveryOrder)
            {
                return;
            }

            var data = tryGetBillChequeData(x.Item1.Id);
            if (data == null)
            {
                // With no data, the exception carries the failure text and the cache stays empty.
                throw new OperationCanceledException(ChequeTemplate.BillChequeFailedMessage);
            }

            cachedBillChequeData = data;
            cachedOrderId = x.Item1.Id;
        }

        private Data.Cheques.BillCheque OnBillChequePrinting(Guid orderId)
        {
            var order = PluginContext.Operations.GetOrderById(orderId);
            if (order is IDeliveryOrder)
            {
                // Delivery orders are skipped here too, returning null instead of a cheque.
                return null;
            }

            var billChequeData = TryGetCachedOrNewBillChequeData(orderId);
            if (billChequeData == null)
            {
                // When neither the cache nor the delegate yields data, the cheque still prints,
                // showing only the failure message.
                return new Data.Cheques.BillCheque
                {
                    BeforeHeader = new XElement("justify", ChequeTemplate.BillChequeFailedMessage)
                };
            }

            var section = order.GetFirstSectionOrDefault();
            // The waiter name and section id pass through as null when the order has no waiter or
            // section.
            var receiptDocElements = PrintDocumentGenerator.GenerateReceiptDocElements(PrintDocumentGenerator.CreateChequeData(billChequeData.PosEvent, order.Waiter?.Name, section?.Id), billChequeData.SignResult, billChequeData.PosInfo, false);
            return new Data.Cheques.BillCheque
            {
                BeforeHeader = new XElement("justify", receiptDocElements)
            };
        }

        private BillChequeData TryGetCachedOrNewBillChequeData(Guid orderId)
        {
            // The cached value is used once, for the order it was fetched for, and then cleared,
            // so a reprint or another order's bill fetches fresh data through the delegate.
            if (cachedBillChequeData != null && cachedOrderId == orderId)
            {
                var data = cachedBillChequeData;
                cachedBillChequeData = null;
                return data;
            }
            return tryGetBillChequeData(orderId);
        }
    }
}
