/*
 * Relays a non-main terminal's waiter activity to the main terminal through named external
 * operations. Handlers subscribed in the constructor feed order edits into an
 * OrderChangesCollector. The collector's session is sent when the waiter leaves the order or
 * another order takes over. Order transfers, deletions and the current waiter's clock on/off are
 * also reported. The main terminal can block this terminal through the registered DemandToBlock
 * operation, and the constructor blocks immediately if the main terminal reports an error state.
 * Every subscription and status bar entry goes onto one stack that Dispose releases in reverse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Runtime.Remoting;
using System.Threading;
using System.Threading.Tasks;
using Brarovo.Front.Api.BoiteNoire.Extensions;
using Brarovo.Front.Api.BoiteNoire.FrontBlocker;
using Brarovo.Front.Api.BoiteNoire.Helpers;
using Brarovo.Front.Api.BoiteNoire.LocalStorage;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.BoiteNoire
{
    public sealed class WaiterOperations : IDisposable
    {
        #region Common

        /// <summary>
        /// Holds everything Dispose must release, including the status bar entry added by
        /// SetMainTerminalSerial; Dispose pops the newest first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        /// <summary>
        /// The waiter attached to messages sent to the main terminal. It is null until
        /// CurrentUserChanged stores a user, and a null user clears it again.
        /// </summary>
        private IUser currentLoggedWaiter;
        /// <summary>
        /// Set at the end of the constructor and cleared after the first non-null user triggers
        /// ProcessUnsentOrdersOnLoad, so the resend runs once per instance.
        /// </summary>
        private bool sendOrdersOnStart;

        private readonly FrontBlocker.FrontBlocker blocker;
        private readonly TimeSpan waiterSerialRequestRetryTime = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Collector for the order being edited, or null when no edit is in progress. Before it is
        /// replaced, OnComplete must run so that the previous session is sent.
        /// </summary>
        private OrderChangesCollector currentOrderChanges;

        #endregion

        public WaiterOperations()
        {
            // Created first because DemandToBlock and the start-up check below open the block
            // screen through it.
            blocker = new FrontBlocker.FrontBlocker(RemoteBlockCondition);

            PluginContext.Log.Info($"Waiter terminalId: {RestaurantHelpers.Terminal.Id}");

            subscriptions.Push(PluginContext.Notifications.CurrentUserChanged.Subscribe(CurrentUserChanged));
            subscriptions.Push(PluginContext.Notifications.UserSessionChanged.Subscribe(ProcessWaiterSessions));
            subscriptions.Push(PluginContext.Notifications.ScreenChanged.Subscribe(OnScreenChange));
            // Requests the terminal info synchronously. If there is no reply, it reschedules
            // itself instead of waiting.
            SetMainTerminalSerial();

            subscriptions.Push(PluginContext.Operations.RegisterExternalOperation<Guid, byte[]>(nameof(BoiteNoire), "DemandToBlock",
                tuple => DemandToBlock(tuple.Item1), CustomSerializationBinder.Instance, null));

            subscriptions.Push(PluginContext.Notifications.OrderChanged.Subscribe(OrderChanged));
            subscriptions.Push(PluginContext.Notifications.BeforeDeleteOrder.Subscribe(tuple => BeforeDel(tuple.Item1)));

            // Fetches bill cheque data as JSON from the main terminal. A null reply, which also
            // results from a missing main terminal or a failed call, is passed on as null.
            subscriptions.Push(new BillChequePrintingHandler(orderId =>
            {
                var billChequeDataJson = ExecuteMainTerminalCall<Guid,string>("GetBillChequeData", orderId);

                return billChequeDataJson is null ? null : Newtonsoft.Json.JsonConvert.DeserializeObject<BillChequeData>(billChequeDataJson);
            }));

            // The check returns false when the main terminal is missing or unreachable, so in that
            // case nothing is blocked.
            if (RemoteBlockCondition())
                blocker.OpenBlockScreen();

            sendOrdersOnStart = true;
        }

        #region EventHandlers

        private void OnScreenChange(IScreen screen)
        {
            // Returning to the order already being collected keeps its collector. Navigating to a
            // different order first completes, and so sends, the previous session. The last
            // argument is true for a delivery order that TryGetOrderById cannot find.
            void OnNavigatingToOrderEditScreen(IOrder order)
            {
                if (currentOrderChanges?.OrderId == order.Id)
                    return;

                currentOrderChanges?.OnComplete(SendOrderEditSession);
                currentOrderChanges = new OrderChangesCollector(order, currentLoggedWaiter, order is IDeliveryOrder && PluginContext.Operations.TryGetOrderById(order.Id) == null);
            }

            PluginContext.Log.Info($"Waiter OnScreenChange {screen}");
            // Only the two edit screens start or keep a collection, and the delivery screen is
            // matched first. Every other screen falls through and ends the current collection.
            switch (screen)
            {
                case IDeliveryOrderEditScreen dScreen:
                    OnNavigatingToOrderEditScreen(dScreen.Order);
                    PluginContext.Log.Info($"Waiter OnScreenChange currentOrder {dScreen.Order.Number}");
                    return;
                case IOrderEditScreen oScreen:
                    OnNavigatingToOrderEditScreen(oScreen.Order);
                    PluginContext.Log.Info($"Waiter OnScreenChange currentOrder {oScreen.Order.Number}");
                    return;
            }

            if (currentOrderChanges != null)
            {
                if (currentOrderChanges.IsDeliveryOrder)
                {
                    PluginContext.Log.Info("Waiting for delayed changes for the delivery...");
                    // Delivery edits can arrive after the screen has been left. This blocks the UI
                    // thread for up to 300 ms to catch one late change before the session is sent;
                    // the wait's subscription is then cancelled.
                    var cancellation = new CancellationTokenSource();
                    var result = PluginContext.Notifications.OrderChanged.Where(e => e.Entity.Id == currentOrderChanges?.OrderId).Take(1).ToTask(cancellation.Token).Wait(TimeSpan.FromMilliseconds(300));
                    cancellation.Cancel();
                    PluginContext.Log.Info(result ? "Received delayed changes for the delivery" : "Stop waiting for delayed changes (timeout)");
                }

                // OnComplete hands the collected session to SendOrderEditSession. Clearing the
                // field makes the next edit screen start a fresh collector.
                currentOrderChanges?.OnComplete(SendOrderEditSession);
                currentOrderChanges = null;
            }
        }

        private void OrderChanged(EntityChangedEventArgs<IOrder> e)
        {
            // Removed events and changes made on other terminals are not reported from this
            // handler.
            if (e.EventType == EntityEventType.Removed)
                return;

            if (e.Entity.LastChangedByOtherTerminal())
                return;

            // A newly created order replaces the current collector; another order's edit session is
            // completed first.
            if (e.EventType == EntityEventType.Created)
            {
                if (currentOrderChanges?.OrderId != e.Entity.Id)
                    currentOrderChanges?.OnComplete(SendOrderEditSession);
                currentOrderChanges = new OrderChangesCollector(e.Entity, currentLoggedWaiter, true);
            }
            
            // Every remaining event reaches the current collector, whichever order it concerns,
            // including a created order that was just given its own collector.
            currentOrderChanges?.OnNext(e.Entity);

            // A deleted order is reported with the object stored by BeforeDel when one exists, and
            // otherwise with the current entity. The flag is true in both cases, and the stored
            // entry is then dropped.
            if (e.EventType == EntityEventType.Updated && e.Entity.Status == OrderStatus.Deleted)
            {
                PluginContext.Log.Info($"Waiter OrderChanged order deleted {e.Entity.Number}");

                var orderChangedData = preDeleteOrdersList.TryGetValue(e.Entity.Id, out var snapshot)
                    ? new Contracts.OrderChangedData(snapshot, currentLoggedWaiter, true)
                    : new Contracts.OrderChangedData(e.Entity, currentLoggedWaiter, true);

                ExecuteMainTerminalCall<Contracts.OrderChangedData, byte[]>("OnOrderChanged", orderChangedData);
                preDeleteOrdersList.Remove(e.Entity.Id);
            }
            else if (e.EventType == EntityEventType.Updated)
            {
                // An update to an order that is neither being edited here nor awaiting deletion is
                // sent as a transfer with the flag false. Updates to the edited order are left to
                // its edit session.
                if (currentOrderChanges?.OrderId != e.Entity.Id && !preDeleteOrdersList.ContainsKey(e.Entity.Id))
                {
                    PluginContext.Log.Info($"Waiter OrderChanged order transfer {e.Entity.Number}");

                    var orderChangedData = new Contracts.OrderChangedData(e.Entity, currentLoggedWaiter, false);
                    ExecuteMainTerminalCall<Contracts.OrderChangedData, byte[]>("OnOrderChanged", orderChangedData);
                }
            }
        }

        /// <summary>
        /// Snapshots of non-delivery orders taken before deletion, keyed by order id. A deletion
        /// tried again after a cancelled one replaces the snapshot.
        /// </summary>
        private readonly Dictionary<Guid, IOrder> preDeleteOrdersList = new Dictionary<Guid, IOrder>();

        /// <summary>
        /// A delivery order is reported at once. For any other order, the object is kept until
        /// OrderChanged sees its Deleted status.
        /// </summary>
        private void BeforeDel(IOrder order)
        {
            PluginContext.Log.Info($"Waiter Before delete order {order.Number}");

            if (order is IDeliveryOrder)
                ExecuteMainTerminalCall<Contracts.OrderChangedData, byte[]>("OnOrderChanged", new Contracts.OrderChangedData(order, currentLoggedWaiter, false));
            else
                preDeleteOrdersList[order.Id] = order;
        }

        /// <summary>
        /// Sends each order that GetOrders returns to the main terminal with the current waiter. It
        /// runs from CurrentUserChanged once the first user is known.
        /// </summary>
        private void ProcessUnsentOrdersOnLoad()
        {
            PluginContext.Log.Info("Waiter ProcessUnsentOrdersOnLoad");

            foreach (var order in PluginContext.Operations.GetOrders(false, false))
            {
                // Orders changed by another terminal are skipped; that terminal sends them.
                if (order.LastChangedByOtherTerminal())
                    continue;

                var orderChangedData = new Contracts.OrderChangedData(order, currentLoggedWaiter, false);
                ExecuteMainTerminalCall<Contracts.OrderChangedData, byte[]>("OnOrderChanged", orderChangedData);
            }
        }

        /// <summary>
        /// Shows the main terminal's reply, followed by an asterisk, in the status bar. An empty or
        /// null reply, which also covers a missing or unreachable main terminal, schedules another
        /// attempt after waiterSerialRequestRetryTime. The attempts repeat every 10 seconds until a
        /// reply arrives.
        /// </summary>
        private void SetMainTerminalSerial()
		{
			var response = ExecuteMainTerminalCall<byte[], string>("GetTerminalInfo", Array.Empty<byte>());
			if (!string.IsNullOrWhiteSpace(response))
			{
				subscriptions.Push(PluginContext.Operations.AddStatusBarInfo(response + "*", false, 255, 1.7));
			}
			else
			{
				Task.Delay(waiterSerialRequestRetryTime).ContinueWith(task => SetMainTerminalSerial());
			}
		}

        #endregion

        #region Events handlers

        private void CurrentUserChanged(IUser user)
        {
            // The assignment inside the log call stores the new user before the check below reads
            // it.
            PluginContext.Log.Info($"Waiter CurrentUserChanged User: {(currentLoggedWaiter = user)?.Name ?? "No Cashier"}");
            if (user != null && sendOrdersOnStart)
            {
                ProcessUnsentOrdersOnLoad();
                sendOrdersOnStart = false;
            }
        }

        /// <summary>
        /// Forwards only the current waiter's session state. Nothing is sent when no waiter is
        /// logged in or when the waiter is missing from the list.
        /// </summary>
        private void ProcessWaiterSessions(IEnumerable<IUser> users)
        {
            var currentCashier = currentLoggedWaiter;
            if (currentCashier == null)
                return;

            var userList = users.ToList();
            PluginContext.Log.Info("Waiter OperateUserSessions " + string.Join(", ", userList.Select(user => $"{user.Name} session is open: {user.IsSessionOpen}")));
            var currentUser = userList.FirstOrDefault(user => user.Id.Equals(currentCashier.Id));

            if (currentUser != null)
            {
                PluginContext.Log.Info("Call External ClockOnOffOperation for user " + currentUser.Name);
                ExecuteMainTerminalCall<Contracts.ClockOnOffData, byte[]>("ClockOnOff", new Contracts.ClockOnOffData(currentUser.Id, currentUser.IsSessionOpen));
            }
        }

        private bool RemoteBlockCondition()
        {
            // Yields false when the main terminal is missing or the call fails, because
            // ExecuteMainTerminalCall then returns default(bool).
            return ExecuteMainTerminalCall<byte[], bool>("TerminalIsInErrorState", Array.Empty<byte>());
        }

        /// <summary>
        /// Opens the block screen only when the given id matches the main terminal's id; requests
        /// naming any other terminal do nothing. The empty array is the reply payload.
        /// </summary>
        private byte[] DemandToBlock(Guid terminalId)
        {
            var terminalToBlock = RestaurantHelpers.MainTerminal;
            if (terminalToBlock?.Id == terminalId)
                blocker.OpenBlockScreen();
            
            return Array.Empty<byte>();
        }

        /// <summary>
        /// Sends one named operation to the main terminal and returns its reply. It returns
        /// default(TResponse) when no main terminal is known or when the call throws
        /// ExternalOperationCallingException: null for strings and objects, false for bool. Other
        /// exceptions reach the caller. A missing registration on the main terminal is logged apart
        /// from other communication failures.
        /// </summary>
        private static TResponse ExecuteMainTerminalCall<TRequest, TResponse>(string operationName, TRequest request)
        {
            var mainTerminal = RestaurantHelpers.MainTerminal;
            if (mainTerminal == null)
                return default(TResponse);

            try
            {
                var response = PluginContext.Operations
                    .CallExternalOperation<TRequest,TResponse>(
                        BoiteNoirePlugin.ModuleId,
                        nameof(BoiteNoire),
                        operationName,
                        request,
                        mainTerminal,
                        null,
                        null);
                PluginContext.Log.Info($"Main terminal responded with result: {response}");
                return response;
            }
            catch (ExternalOperationCallingException e)
            {
                PluginContext.Log.Warn(e.Reason == ExternalOperationCallingExceptionReason.NotRegistered ?
                    $"Registered operation not found on terminal {mainTerminal.Name} ({mainTerminal.Id}) {e}" :
                    $"Failed to communicate with main terminal {e}");
            }
            return default(TResponse);
        }

        private static void SendOrderEditSession(Contracts.OrderEditSessionData changes)
        {
            // Expects changes to hold at least one state, since the first one's number is logged.
            PluginContext.Log.Info($"Waiter OnScreenChange currentOrder end editing {changes.States[0].Number}");
            ExecuteMainTerminalCall<Contracts.OrderEditSessionData, byte[]>("SendOrderEditSession", changes);
        }

        #endregion

        #region IDisposable implementation

        /// <summary>
        /// Releases items newest first. A RemotingException from one disposal is swallowed so the
        /// remaining items are still released.
        /// </summary>
        public void Dispose()
        {
            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();
                try
                {
                    subscription.Dispose();
                }
                catch (RemotingException)
                {
                }
            }
        }

        #endregion
    }
}
