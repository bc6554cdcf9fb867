/*
 * Implements the main terminal's cash register on top of an FdmClient. Receipts, order changes,
 * pay-ins and pay-outs and clock events each become an FDM event sent through Send. Send stores
 * the event in OrderStorage and blocks this terminal and the group's others when the FDM throws
 * FdmUnavailableException, or when earlier events are still waiting. Start must run before any
 * job, because CheckStarted throws while fdm is null, as it is again after Stop. Start builds the
 * client, the storage and the blocker, and registers external operations and subscriptions that
 * Stop disposes. The blocker's poll, SendCachedOperations, sends the waiting events in turn and,
 * once none is left, clears the list of blocked terminals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;
using FDM.Client;
using Newtonsoft.Json;
using Brarovo.Front.Api.BoiteNoire.Extensions;
using Brarovo.Front.Api.BoiteNoire.Helpers;
using Brarovo.Front.Api.BoiteNoire.LocalStorage;
using Brarovo.Front.Api.BoiteNoire.Resources;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Settings;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.BoiteNoire
{
	/// <summary>
	/// The cash register of the main terminal: every receipt, order change, bill, pay-in/out, clock-in/out and
	/// report goes through the FDM; while it can't be reached operations are queued and terminals blocked.
	/// </summary>
	sealed class BoiteNoire : ICashRegister
	{
		/// <summary>
		/// Every PaymentTypeEnum value except Unknown, in declaration order.
		/// </summary>
		public static readonly IReadOnlyList<PaymentTypeEnum> DefaultPayments = Enum.GetValues(typeof(PaymentTypeEnum))
			.Cast<PaymentTypeEnum>()
			.Where(type => type != PaymentTypeEnum.Unknown)
			.ToList();

		public static readonly FiscalRegisterPaymentType OtherPaymentType = PaymentTypeEnum.Other.ToPaymentItem();

		/// <summary>
		/// Percentages keyed by tax id. CreateProductLine and the FdmClient read their rates from
		/// settings.FiscalRegisterTaxItems, not from this table.
		/// </summary>
		public static readonly IReadOnlyDictionary<string, FiscalRegisterTaxItem> DefaultTaxItems = new Dictionary<string, decimal>
			{
				{ "A", 21 }, { "B", 12 }, { "C", 6 }, { "D", 0 }
			}
			.ToDictionary(item => item.Key, item => new FiscalRegisterTaxItem { TaxId = item.Key, TaxPercent = item.Value });

		/// <summary>
		/// Prepayments carry no goods: they are registered, and voided on the final receipt, at this rate.
		/// </summary>
		private const string PrepaymentTaxId = "D";

		private readonly Guid deviceId;
		/// <summary>
		/// Taken by each job and by the blocker's poll, so document numbers, storage and the FDM
		/// client are used by one of them at a time.
		/// </summary>
		private readonly object sync = new object();
		/// <summary>
		/// A stack, so Stop disposes the registrations in the reverse of the order Start made them.
		/// </summary>
		private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();
		private BoiteNoireSettings settings;
		private PosInfo posInfo;
		private BoiteNoireConfig config;
		private OrderStorage storage;
		private FdmClient fdm;
		private FrontBlocker.FrontBlocker blocker;
		/// <summary>
		/// The culture that FDM reports are requested and parsed in.
		/// </summary>
		private string cultureName;

		public BoiteNoire(Guid deviceId, CashRegisterSettings settings)
		{
			this.deviceId = deviceId;
			Setup(settings);
		}

		public void Setup(DeviceSettings newSettings)
		{
			// Only the settings wrapper is replaced. The FdmClient built in Start keeps the values
			// it was given, while CreateProductLine and GetPaymentType read the new settings.
			settings = new BoiteNoireSettings((CashRegisterSettings)newSettings);
		}

		public void Start()
		{
			posInfo = new PosInfo(settings.PosSerial.Value);
			config = new BoiteNoireConfig(deviceId.ToString());
			storage = new OrderStorage();
			// Prepayment records older than config.StorageDaysLimit are dropped on each start.
			storage.RemoveOldPrepaymentData(config.StorageDaysLimit);
			// The language falls back to "en", and the culture to the current culture, when the
			// setting has no selected value.
			ChequeTemplate.Culture = CultureInfo.GetCultureInfo(GetSelectedValue(settings.Language) ?? Languages.en.ToString());
			cultureName = GetSelectedValue(settings.Culture) ?? CultureInfo.CurrentCulture.Name;
			// The tax map is keyed by TaxId, so two settings items with the same id make
			// ToDictionary throw and Start fail.
			fdm = new FdmClient(settings.PosSerial.Value, settings.FdmKey.Value, settings.PassPhrase.Value,
				settings.FiscalRegisterTaxItems.ToDictionary(item => item.TaxId, item => item.TaxPercent), posInfo.CompanyName, posInfo.CompanyTaxId);
			blocker = new FrontBlocker.FrontBlocker(SendCachedOperations);

			// These operations are what the group's other terminals call on this one; each
			// registration joins subscriptions and is undone by Stop.
			RegisterOperation<byte[], string>(Contracts.GetTerminalInfoOperation, request => posInfo.PosSerialNumber);
			RegisterOperation<Contracts.ClockOnOffData, byte[]>(Contracts.ClockOnOffOperation,
				data => Done(() => ClockOnOff(PluginContext.Operations.GetUserById(data.UserId), data.IsSessionOpen)));
			RegisterOperation<byte[], bool>(Contracts.TerminalIsInErrorState, request => blocker.ErrorState);
			RegisterOperation<Contracts.OrderChangedData, byte[]>(Contracts.OnOrderChanged,
				data => Done(() => RegisterOrderChange(data.Order, data.User, data.IsDeleting)));
			// Only the last state of an edit session is compared and registered; an empty session
			// does nothing.
			RegisterOperation<Contracts.OrderEditSessionData, byte[]>(Contracts.SendOrderEditSession,
				data => Done(() =>
				{
					if (data.States.Any())
						RegisterOrderChange(data.States.Last(), data.User, false);
				}));
			// Null when the order is unknown or the FDM can't sign now; otherwise the signed bill
			// data as JSON.
			RegisterOperation<Guid, string>(Contracts.GetBillChequeData, orderId =>
			{
				var data = TryGetBillChequeData(orderId);
				return data == null ? null : JsonConvert.SerializeObject(data);
			});
			subscriptions.Push(new BillChequePrintingHandler(TryGetBillChequeData));
			subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(OnOrderChanged));
			// Each user in a session change gets a clock event: on when the session is open, off
			// when it is closed.
			subscriptions.Push(PluginContext.Notifications.UserSessionChanged.Subscribe(users => users.ForEach(user => ClockOnOff(user, user.IsSessionOpen))));

			// Operations left queued by an earlier run are sent by the blocker's poll.
			if (storage.ContainsCachedOperations())
				Block();
		}

		public void Stop()
		{
			while (subscriptions.Any())
				subscriptions.Pop().Dispose();
			// With fdm null, CheckStarted makes every later job throw until Start runs again.
			fdm = null;
			storage = null;
		}

		#region Jobs

		public CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager)
		{
			lock (sync)
			{
				CheckStarted();
				// Only cash payments must be rounded; card and other payments may hold any sum.
				var cashSum = chequeTask.Payments.Where(payment => payment.IsCash).Sum(payment => payment.Sum);
				if (!RoundingHelpers.IsCorrectlyRoundedCashPayment(cashSum))
				{
					// With a step of 0.05, a cash sum of 10.03 is 200.6 steps, which rounds to
					// 201, or 10.05, and the message shows the difference -0.02. Math.Round sends
					// halves to the even number, so 200.5 steps become 200.
					var roundedSum = Math.Round(cashSum / RoundingHelpers.CashSumMultiplicityStep) * RoundingHelpers.CashSumMultiplicityStep;
					throw new InvalidOperationException(string.Format(LocalResources.IncorrectCashSumRounding, cashSum - roundedSum));
				}

				var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId);
				var cashierName = chequeTask.Cashier?.Name;
				var sectionId = order.GetFirstSectionOrDefault()?.Id;

				// A retry after the receipt was signed but not printed reprints it without signing again.
				var closingEvents = storage.GetClosingOrderState(order.Id);
				if (closingEvents != null)
				{
					foreach (var closingEvent in closingEvents)
						PrintFiscalReceipt(PrintDocumentGenerator.CreateChequeData(closingEvent, cashierName, sectionId), closingEvent.SignResult, order.Id);
					// The retry reuses the stored event's transaction number, so no new document
					// number is taken.
					return FinishOrder(chequeTask, order, closingEvents.Last().PosEvent.TransactionNumber);
				}

				var posEvent = new PosEvent
				{
					IsRefund = chequeTask.IsRefund,
					OperatorId = chequeTask.Cashier.GetSocialNumber(),
					TransactionNumber = TakeDocumentNumber()
				};
				// Sums paid by an earlier prepayment aren't listed as payments; on a final receipt
				// they void that prepayment's product line instead.
				var payments = chequeTask.Payments.Where(payment => payment.PrepaymentId == null).ToList();
				if (chequeTask.PrepaymentId != null)
				{
					// A prepayment receipt has one line at the zero rate D, coded with its own
					// transaction number, whose price is everything paid now: paying 20 gives 1 ×
					// 20. FinishOrder stores that number so the final receipt can void the line.
					posEvent.Products.Add(CreateProductLine(posEvent.TransactionNumber.ToString(), string.Format(LocalResources.PrepaymentForOrder_0, order.Number),
						1, payments.Sum(payment => payment.Sum), PrepaymentTaxId));
				}
				else
				{
					posEvent.Products.AddRange(chequeTask.Sales.Select(CreateProductLine));
					// Each stored prepayment is voided with quantity -1 at the sum the final
					// receipt pays from it, so the prepaid 20 becomes -1 × 20 = -20. With no
					// stored prepayments no void line is added.
					foreach (var prepayment in storage.GetPrepaymentRegisterId(order.Id) ?? new List<PrepaymentInfo>())
					{
						var prepaidSum = chequeTask.Payments.Where(payment => payment.PrepaymentId == prepayment.PrepaymentId).Sum(payment => payment.Sum);
						posEvent.Products.Add(CreateProductLine(prepayment.PrepaymentRegisterId, string.Format(LocalResources.VoidPrepaymentForOrder_0, order.Number),
							-1, prepaidSum, PrepaymentTaxId));
					}
				}

				var paymentLines = payments
					.Select(payment => new PaymentLine(payment.FiscalPaymentTypeId, payment.Name, GetPaymentType(payment.FiscalPaymentTypeId), 1, payment.Sum))
					.Normalize()
					.ToList();
				paymentLines.AddRoundingPayment(posEvent.Products);
				posEvent.Payments = paymentLines;

				var chequeData = PrintDocumentGenerator.CreateChequeData(posEvent, cashierName, sectionId);
				// The closing state is stored after signing and before printing, so a failed print
				// leaves it for the retry branch above; PrintFiscalReceipt removes it once the
				// receipt is printed. When the FDM can't be reached, the whole cheque data is
				// queued, and SendCachedOperation signs and prints it later.
				Send(chequeData, data =>
				{
					var signResult = fdm.Sign(data.PosEvent);
					storage.UpdateClosingOrderState(order.Id, new List<ExtendedPosEvent> { new ExtendedPosEvent { PosEvent = data.PosEvent, SignResult = signResult } });
					PrintFiscalReceipt(data, signResult, order.Id);
				});
				// The order is finished with the number taken above, whether the receipt was sent
				// or queued.
				return FinishOrder(chequeTask, order, posEvent.TransactionNumber);
			}
		}

		public void PayIn(decimal sum, IUser cashier)
		{
			PayInOut(sum, cashier);
		}

		public void PayOut(decimal sum, IUser cashier)
		{
			// Pay-outs reach the FDM as negative amounts: paying out 50 registers -50.
			PayInOut(-sum, cashier);
		}

		public void DoXReport(IUser cashier)
		{
			PrintReport(culture => fdm.GetXReport(culture));
		}

		public void DoZReport(IUser cashier)
		{
			PrintReport(culture => fdm.GetZReport(culture));
			// Reached only once the Z report is printed, because PrintReport throws when there is
			// no report.
			storage.RemoveFinishedOrders();
		}

		private void PayInOut(decimal sum, IUser cashier)
		{
			lock (sync)
			{
				CheckStarted();
				// The pay-in/out document is printed whether the drawer event was sent or queued.
				Send(new DrawerInOutEvent { OperatorId = cashier.GetSocialNumber(), Amount = sum }, fdm.RegisterDrawerEvent);
				Print(PrintDocumentGenerator.GeneratePayInOutDocElements(sum, cashier, posInfo));
			}
		}

		private void PrintReport(Func<CultureInfo, string> getReport)
		{
			string report;
			lock (sync)
			{
				CheckStarted();
				// Only the fetch runs under the lock; parsing and printing happen after it is
				// released.
				report = CallFdmNow(() => getReport(CultureInfo.GetCultureInfo(cultureName)));
			}
			// Reports are never queued: when the FDM is unreachable or operations are waiting, the
			// job fails instead.
			if (report == null)
				throw new InvalidOperationException(LocalResources.ErrorMessageNoConnectionWithFdm);

			// Each data set of the parsed report is printed as its own document.
			foreach (var dataSet in ReportParser.ParseReport(report, cultureName).DataSets)
				Print(PrintDocumentGenerator.GenerateReportDocElements(dataSet, posInfo));
		}

		private void ClockOnOff(IUser user, bool isSessionOpen)
		{
			lock (sync)
			{
				CheckStarted();
				Send(new ClockOnOffEvent { OperatorId = user.GetSocialNumber(), IsClockOn = isSessionOpen }, fdm.RegisterClockEvent);
			}
		}

		private void OnOrderChanged(EntityChangedEventArgs<IOrder> e)
		{
			// Changes made on other terminals reach this device through their own calls.
			if (e.EventType == EntityEventType.Removed || e.Entity.LastChangedByOtherTerminal())
				return;

			// A deleted order is registered with no sales, so every stored line goes to the FDM
			// with a negative quantity.
			RegisterOrderChange(e.Entity, e.Entity.Waiter, e.Entity.Status == OrderStatus.Deleted);
		}

		/// <summary>
		/// Compares the order with its stored state and sends the lines whose quantity changed to the FDM as a
		/// pro forma.
		/// </summary>
		private void RegisterOrderChange(IOrder order, IUser user, bool isDeleting)
		{
			lock (sync)
			{
				CheckStarted();
				var decomposedOrder = new DecomposedOrder(order.Id, order.ResultSum);
				if (!isDeleting)
				{
					// Items with the same product number merge into one line whose quantity is the
					// sum and whose name and price come from the first item: amounts 1 and 2 of
					// code P1 give quantity 3. Deleted items are left out.
					decomposedOrder.Sales.AddRange(order.Items
						.Where(item => !item.Deleted)
						.OfType<IOrderProductItem>()
						.GroupBy(item => item.Product.Number)
						.Select(group => new DecomposedSaleLine(group.Key, group.First().Product.Name, group.Sum(item => item.Amount), group.First().Price)));
				}

				// An order with no stored state is compared with an empty list, so all its lines
				// count as new.
				var storedSales = storage.GetOrderState(order.Id)?.Order?.Sales ?? new List<DecomposedSaleLine>();
				// Each line's change is its new quantity minus the stored one. Stored 3 and now 1
				// gives -2; a new product at 2 gives +2; a product gone from the order, stored at
				// 1, gives -1 with the stored line's name and price.
				var changedLines = decomposedOrder.Sales
					.FullOuterJoin(storedSales, line => line.ProductCode, line => line.ProductCode)
					.Select(pair => (line: pair.outerItem ?? pair.innerItem, quantity: (pair.outerItem?.Quantity ?? 0) - (pair.innerItem?.Quantity ?? 0)))
					.Where(change => change.quantity != 0)
					.ToList();
				// When nothing changed, the stored state is left as it was; a deletion still goes
				// on to be marked Finished.
				if (!changedLines.Any() && !isDeleting)
					return;

				if (changedLines.Any())
				{
					var posEvent = new PosEvent { IsProForma = true, OperatorId = user.GetSocialNumber(), TransactionNumber = TakeDocumentNumber() };
					// The tax id comes from the first order item with that product code.
					posEvent.Products.AddRange(changedLines.Select(change => CreateProductLine(change.line.ProductCode, change.line.Name, change.quantity,
						change.line.Price, order.Items.OfType<IOrderProductItem>().FirstOrDefault(item => item.Product.Number == change.line.ProductCode)?.Product.TaxId)));
					PluginContext.Log.Info($"Order #{order.Number}: {changedLines.Count} changed line(s) registered as a pro forma");
					Send(posEvent, pe => fdm.Sign(pe));
				}
				// The new quantities become the stored state, so the next change is compared
				// against them.
				storage.UpdateOrder(order.Id, decomposedOrder, isDeleting ? OrderStateEntityItem.OrderState.Finished : OrderStateEntityItem.OrderState.Open);
			}
		}

		/// <summary>
		/// Signs a pro forma of the whole order for its bill; null when the FDM can't sign it now.
		/// </summary>
		private BillChequeData TryGetBillChequeData(Guid orderId)
		{
			var order = PluginContext.Operations.TryGetOrderById(orderId);
			// An unknown order returns null before any document number is taken.
			if (order == null)
				return null;

			lock (sync)
			{
				CheckStarted();
				var posEvent = new PosEvent { IsProForma = true, OperatorId = order.Waiter.GetSocialNumber(), TransactionNumber = TakeDocumentNumber() };
				// Unlike RegisterOrderChange, each undeleted item becomes its own line with its
				// full amount, without grouping.
				posEvent.Products.AddRange(order.Items
					.Where(item => !item.Deleted)
					.OfType<IOrderProductItem>()
					.Select(item => CreateProductLine(item.Product.Number, item.Product.Name, item.Amount, item.Price, item.Product.TaxId)));
				// Nothing is queued here: when the FDM can't sign now, the bill gets no data.
				var signResult = CallFdmNow(() => fdm.Sign(posEvent));
				return signResult == null ? null : new BillChequeData { PosEvent = posEvent, PosInfo = posInfo, SignResult = signResult };
			}
		}

		#endregion

		#region FDM connection

		/// <summary>
		/// Sends the operation, or queues it when the FDM can't be reached or operations are queued already.
		/// </summary>
		private void Send<T>(T operation, Action<T> send) where T : class
		{
			// Once anything is queued, new operations go behind it without being tried, so the FDM
			// receives them in order.
			if (!storage.ContainsCachedOperations())
			{
				try
				{
					send(operation);
					return;
				}
				catch (FdmUnavailableException exception)
				{
					// Only FdmUnavailableException leads to queueing; any other exception from
					// send propagates and nothing is cached.
					PluginContext.Log.Warn("FDM unreachable, queueing " + typeof(T).Name + ": " + exception.Message);
				}
			}
			storage.CacheOperation(operation);
			// Block runs for each queued operation, even while the terminals are already blocked.
			Block();
		}

		/// <summary>
		/// For what needs the FDM at once: null when it can't be reached or operations are queued.
		/// </summary>
		private T CallFdmNow<T>(Func<T> call) where T : class
		{
			if (storage.ContainsCachedOperations())
				return null;
			try
			{
				return call();
			}
			catch (FdmUnavailableException exception)
			{
				PluginContext.Log.Warn("FDM unreachable: " + exception.Message);
				return null;
			}
		}

		private void Block()
		{
			blocker.OpenBlockScreen();
			// Every other terminal of the group is asked to block. Those that accept are recorded
			// in storage for SendCachedOperations to clear, and a failed call is logged and
			// skipped.
			foreach (var terminal in RestaurantHelpers.Group.Terminals.Where(terminal => terminal.Id != RestaurantHelpers.Terminal.Id))
			{
				try
				{
					PluginContext.Operations.CallExternalOperation<Guid, byte[]>(BoiteNoirePlugin.ModuleId, nameof(BoiteNoire), Contracts.DemandToBlock,
						RestaurantHelpers.Terminal.Id, terminal);
					storage.AddBlockedTerminal(terminal.Id);
				}
				catch (ExternalOperationCallingException exception)
				{
					PluginContext.Log.Warn($"Terminal {terminal.Name} wasn't blocked: {exception.Message}");
				}
			}
		}

		/// <summary>
		/// The blocker's poll: sends the queued operations in turn; true while any is left.
		/// </summary>
		private bool SendCachedOperations()
		{
			lock (sync)
			{
				// An operation leaves the queue only after it was sent. On FdmUnavailableException
				// it and the ones after it stay, and true tells the blocker to poll again. Other
				// exceptions propagate with the operation still queued.
				for (var operation = storage.GetFirstCachedOperation(); operation != null; operation = storage.GetFirstCachedOperation())
				{
					try
					{
						SendCachedOperation(operation);
					}
					catch (FdmUnavailableException)
					{
						return true;
					}
					storage.RemoveCachedOperation(operation.Id);
				}
				// With the queue empty, the recorded blocked terminals are cleared and false ends
				// the block.
				storage.GetBlockedTerminalsList().ForEach(storage.RemoveBlockedTerminal);
				return false;
			}
		}

		private void SendCachedOperation(CachedOperationsEntityItem operation)
		{
			switch (operation.OperationType)
			{
				case CachedOperationType.PosEvent:
					var chequeData = JsonConvert.DeserializeObject<DoChequeData>(operation.OperationData);
					// A queued receipt is signed now and printed as fiscal; no closing state is
					// stored on this path.
					Print(PrintDocumentGenerator.GenerateReceiptDocElements(chequeData, fdm.Sign(chequeData.PosEvent), posInfo, isFiscal: true));
					break;
				case CachedOperationType.PosEventProForma:
					fdm.Sign(JsonConvert.DeserializeObject<PosEvent>(operation.OperationData));
					break;
				case CachedOperationType.CashInOut:
					fdm.RegisterDrawerEvent(JsonConvert.DeserializeObject<DrawerInOutEvent>(operation.OperationData));
					break;
				case CachedOperationType.ClockOnOffEvent:
					fdm.RegisterClockEvent(JsonConvert.DeserializeObject<ClockOnOffEvent>(operation.OperationData));
					break;
			}
		}

		#endregion

		#region Helpers

		private void CheckStarted()
		{
			if (fdm == null)
				throw new InvalidOperationException(LocalResources.DeviceNotInitedError);
		}

		private int TakeDocumentNumber()
		{
			// Returns the current number and stores the next one: with 41 stored, 41 is returned
			// and 42 stored.
			var documentNumber = config.DocumentNumber;
			config.DocumentNumber = documentNumber + 1;
			return documentNumber;
		}

		private void PrintFiscalReceipt(DoChequeData chequeData, LocalSignResult signResult, Guid orderId)
		{
			Print(PrintDocumentGenerator.GenerateReceiptDocElements(chequeData, signResult, posInfo, isFiscal: true));
			// Printing comes first, so the closing state survives a failed print.
			storage.RemoveClosingOrderState(orderId);
		}

		private CashRegisterResult FinishOrder(ChequeTask chequeTask, IOrder order, int documentNumber)
		{
			// A prepayment stores its transaction number as the register id that a later final
			// receipt voids; any other receipt marks the order state Finished.
			if (chequeTask.PrepaymentId != null)
				storage.UpdatePrepaymentData(order.Id, new PrepaymentInfo(chequeTask.PrepaymentId.Value,
					string.Format(LocalResources.PrepaymentForOrder_0, order.Number), documentNumber.ToString()));
			else
				storage.UpdateOrderState(order.Id, OrderStateEntityItem.OrderState.Finished);
			return new CashRegisterResult { DocumentNumber = documentNumber };
		}

		private ProductLine CreateProductLine(ChequeSale sale)
		{
			var line = CreateProductLine(sale.ProductCode, sale.Name, sale.Amount, sale.Price, sale.TaxId);
			// Both discount lines are added even when their amounts are zero.
			line.Discounts.Add(new DiscountLine { DiscountType = DiscountTypes.LINE, DiscountAmount = sale.DiscountSum });
			line.Discounts.Add(new DiscountLine { DiscountType = DiscountTypes.RECEIPT, DiscountAmount = sale.ReceiptDiscountSum });
			return line;
		}

		private ProductLine CreateProductLine(string code, string name, decimal quantity, decimal price, string taxId)
		{
			// Tax ids match without regard to case, so "a" finds "A"; a null or unknown id throws.
			var taxItem = settings.FiscalRegisterTaxItems.FirstOrDefault(item => item.TaxId.Equals(taxId, StringComparison.InvariantCultureIgnoreCase))
				?? throw new InvalidOperationException(LocalResources.VatWithIdNotFound);
			return new ProductLine
			{
				ProductId = code,
				ProductName = name,
				ProductGroupId = taxItem.TaxId,
				ProductGroupName = taxItem.TaxId,
				Quantity = quantity,
				SellingPrice = quantity * price,
				VatRateId = taxItem.TaxId,
				PrintVatRateId = taxItem.TaxId
			};
		}

		private PaymentTypes GetPaymentType(int fiscalPaymentTypeId)
		{
			// The id must be among the configured payment types, and the name of its
			// PaymentTypeEnum value must also name a PaymentTypes value, since the two are matched
			// by name.
			if (settings.FiscalRegisterPaymentTypes.All(type => type.Id != fiscalPaymentTypeId)
				|| !Enum.TryParse(((PaymentTypeEnum)fiscalPaymentTypeId).ToString(), out PaymentTypes paymentType))
				throw new InvalidOperationException(LocalResources.PaymentTypeWithIdNotFound);
			return paymentType;
		}

		private static string GetSelectedValue(DeviceCustomEnumSetting setting)
		{
			// Null when the setting is absent or has no selected value.
			return setting?.Values.FirstOrDefault(value => value.IsDefault)?.Name;
		}

		private void RegisterOperation<TRequest, TResponse>(string operationName, Func<TRequest, TResponse> handler)
		{
			// Registered under the service name BoiteNoire with the custom binder and no timeout;
			// the calling terminal is not passed to the handler.
			subscriptions.Push(PluginContext.Operations.RegisterExternalOperation<TRequest, TResponse>(nameof(BoiteNoire), operationName,
				call => handler(call.request), CustomSerializationBinder.Instance, null));
		}

		private static byte[] Done(Action action)
		{
			action();
			// Operations that have no result answer with an empty byte array.
			return Array.Empty<byte>();
		}

		private static void Print(IEnumerable<XElement> document)
		{
			PluginContext.Operations.Print(document);
		}

		#endregion
	}

	static class PaymentTypeEnumExtensions
	{
		public static FiscalRegisterPaymentType ToPaymentItem(this PaymentTypeEnum type)
		{
			// Id is the enum's numeric value and Name its identifier.
			return new FiscalRegisterPaymentType { Id = (int)type, Name = type.ToString() };
		}
	}
}
