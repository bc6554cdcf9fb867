// Stand-in for the POS front host program: one restaurant with a main terminal (one point of sale) and a waiter
// terminal, each in its own AppDomain with its own PluginContext; orders, users and external operations are shared
// through the Restaurant object in the default domain. Not a rebuild of the front: just enough to run the plug-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.Exceptions;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api.Host
{
    /// <summary>What the terminals share: orders, users, external operations and the output.</summary>
    public sealed class Restaurant : MarshalByRefObject
    {
        private readonly object sync = new object();
        private readonly Dictionary<Guid, Order> orders = new Dictionary<Guid, Order>();
        private readonly Dictionary<Guid, User> users = new Dictionary<Guid, User>();
        private readonly Dictionary<(Guid, string, string), TerminalAgent> operations = new Dictionary<(Guid, string, string), TerminalAgent>();
        private readonly List<TerminalAgent> agents = new List<TerminalAgent>();
        private readonly List<string> output = new List<string>();

        public Restaurant(string runDirectory)
        {
            RunDirectory = runDirectory;
            Group = new TerminalsGroup { Terminals = new List<Terminal> { new Terminal { Name = "main" }, new Terminal { Name = "waiter" } } };
        }

        public string RunDirectory { get; }
        public TerminalsGroup Group { get; }
        public RestaurantInfo Info { get; } = new RestaurantInfo { Name = "Le Petit Bistro", TaxId = "BE0123456749", Address = "Rue Haute 1, 1000 Bruxelles" };
        public Section Hall { get; } = new Section { Name = "Hall" };
        public TerminalAgent Main => agents.First(agent => agent.Terminal.Equals(Group.Terminals[0]));
        public TerminalAgent Waiter => agents.First(agent => agent.Terminal.Equals(Group.Terminals[1]));
        public bool Echo { get; set; } = true;

        public override object InitializeLifetimeService() => null;

        /// <summary>Starts the terminal in a domain of its own, loading the plug-in as the front does.</summary>
        public TerminalAgent StartTerminal(Terminal terminal, string pluginTypeName)
        {
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ApplicationBase = Path.GetDirectoryName(new Uri(typeof(Restaurant).Assembly.CodeBase).LocalPath);
            var domain = AppDomain.CreateDomain(terminal.Name, null, setup);
            var agent = (TerminalAgent)domain.CreateInstanceAndUnwrap(typeof(TerminalAgent).Assembly.FullName, typeof(TerminalAgent).FullName);
            lock (sync)
                agents.Add(agent);
            agent.Start(this, terminal, pluginTypeName);
            return agent;
        }

        public void Stop()
        {
            foreach (var agent in agents.AsEnumerable().Reverse())
                agent.Stop();
        }

        public void Output(string terminal, string line)
        {
            lock (output)
            {
                output.Add(terminal + "> " + line);
                if (Echo)
                    Console.WriteLine(terminal + "> " + line);
            }
        }

        public string[] TakeOutput()
        {
            lock (output)
            {
                var lines = output.ToArray();
                output.Clear();
                return lines;
            }
        }

        public User GetOrAddUser(User user)
        {
            lock (sync)
            {
                if (!users.ContainsKey(user.Id))
                    users[user.Id] = user;
                return users[user.Id];
            }
        }

        public User GetUser(Guid id)
        {
            lock (sync)
                return users.TryGetValue(id, out var user) ? user : null;
        }

        public void SaveUser(User user)
        {
            lock (sync)
                users[user.Id] = user;
        }

        public int NextOrderNumber()
        {
            lock (sync)
                return orders.Count + 1;
        }

        public Order GetOrder(Guid id)
        {
            lock (sync)
                return orders.TryGetValue(id, out var order) ? order : null;
        }

        public Order GetOrder(int number)
        {
            lock (sync)
                return orders.Values.FirstOrDefault(order => order.Number == number);
        }

        public List<Order> GetOrders()
        {
            lock (sync)
                return orders.Values.OrderBy(order => order.Number).ToList();
        }

        /// <summary>Stores the order as changed by the terminal and notifies every terminal of it.</summary>
        public void SaveOrder(Order order, Guid terminalId, EntityEventType eventType)
        {
            lock (sync)
            {
                order.Revision++;
                order.LastChangedTerminalId = terminalId;
                orders[order.Id] = order;
            }
            foreach (var agent in agents.ToList())
                agent.NotifyOrderChanged(order, eventType);
        }

        public void RegisterOperation(Guid terminalId, string serviceName, string operationName, TerminalAgent agent)
        {
            lock (sync)
                operations[(terminalId, serviceName, operationName)] = agent;
        }

        public void UnregisterOperation(Guid terminalId, string serviceName, string operationName)
        {
            lock (sync)
                operations.Remove((terminalId, serviceName, operationName));
        }

        public byte[] CallOperation(Guid terminalId, string serviceName, string operationName, byte[] request, Terminal caller)
        {
            TerminalAgent agent;
            lock (sync)
                operations.TryGetValue((terminalId, serviceName, operationName), out agent);
            if (agent == null)
                throw new ExternalOperationCallingException(ExternalOperationCallingExceptionReason.NotRegistered,
                    $"{serviceName}.{operationName} is not registered on terminal {terminalId}");
            return agent.InvokeOperation(serviceName, operationName, request, caller);
        }
    }

    /// <summary>One terminal of the front, living in its own AppDomain: its PluginContext and its user's actions.</summary>
    public sealed class TerminalAgent : MarshalByRefObject, IOperationService, INotificationService, ILog, IIntegrationService
    {
        private const int Width = 42;
        private readonly Dictionary<(string, string), Func<byte[], Terminal, byte[]>> handlers = new Dictionary<(string, string), Func<byte[], Terminal, byte[]>>();
        private readonly Subject<IUser> currentUserChanged = new Subject<IUser>();
        private readonly Subject<IEnumerable<IUser>> userSessionChanged = new Subject<IEnumerable<IUser>>();
        private readonly Subject<IScreen> screenChanged = new Subject<IScreen>();
        private readonly Subject<EntityChangedEventArgs<IOrder>> orderChanged = new Subject<EntityChangedEventArgs<IOrder>>();
        private readonly Subject<(IOrder, IUser)> beforeDeleteOrder = new Subject<(IOrder, IUser)>();
        private readonly Subject<(IOrder, IUser, IOperationService, IViewManager)> beforeOrderBill = new Subject<(IOrder, IUser, IOperationService, IViewManager)>();
        private readonly Hook<Guid, BillCheque> billChequePrinting = new Hook<Guid, BillCheque>();
        private Restaurant restaurant;
        private Terminal terminal;
        public Terminal Terminal => terminal;
        private IDisposable plugin;
        private int moduleId;
        private Guid? editedOrderId;

        public static TerminalAgent Current { get; private set; }
        public User CurrentUser { get; private set; }
        public bool IsBlocked { get; private set; }
        /// <summary>Set once a cash register is created and started for this terminal.</summary>
        public ICashRegister CashRegister { get; set; }
        /// <summary>Set once a rounding handler is registered for this terminal.</summary>
        public Func<IOrder, decimal> RoundingHandler { get; set; }

        public override object InitializeLifetimeService() => null;

        public T Create<T>() where T : MarshalByRefObject, new() => new T();
        public T Execute<T>(Func<T> function) => function();

        public void Start(Restaurant restaurant, Terminal terminal, string pluginTypeName)
        {
            Current = this;
            this.restaurant = restaurant;
            this.terminal = terminal;
            PluginContext.Operations = this;
            PluginContext.Notifications = this;
            PluginContext.Log = this;
            PluginContext.Integration = this;
            // The block-screen plug-in, played by the front.
            RegisterExternalOperation<string, bool>("BlockScreenPlugin", "BlockTerminal", call => Block(true, call.request), null, null);
            RegisterExternalOperation<byte[], bool>("BlockScreenPlugin", "UnblockTerminal", call => Block(false, null), null, null);
            var pluginType = Type.GetType(pluginTypeName, true);
            moduleId = ((PluginLicenseModuleIdAttribute)Attribute.GetCustomAttribute(pluginType, typeof(PluginLicenseModuleIdAttribute))).ModuleId;
            plugin = (IDisposable)Activator.CreateInstance(pluginType);
        }

        public void Stop()
        {
            CashRegister?.Stop();
            plugin.Dispose();
        }

        private bool Block(bool block, string reason)
        {
            IsBlocked = block;
            Output(block ? "SCREEN BLOCKED: " + reason : "SCREEN UNBLOCKED");
            return true;
        }

        private void Output(string line) => restaurant.Output(terminal.Name, line);

        #region User actions

        public void Login(User user)
        {
            CurrentUser = restaurant.GetOrAddUser(user);
            currentUserChanged.OnNext(CurrentUser);
        }

        public void SetSession(bool isOpen)
        {
            CurrentUser.IsSessionOpen = isOpen;
            restaurant.SaveUser(CurrentUser);
            userSessionChanged.OnNext(new IUser[] { CurrentUser });
        }

        public int NewOrder(int? table)
        {
            var order = table == null ? new DeliveryOrder() : new Order { Tables = { new Table { Number = table.Value, Section = restaurant.Hall } } };
            order.Number = restaurant.NextOrderNumber();
            order.Waiter = CurrentUser;
            restaurant.SaveOrder(order, terminal.Id, EntityEventType.Created);
            OpenOrder(order);
            return order.Number;
        }

        public void AddItem(int orderNumber, string code, string name, decimal amount, decimal price, string taxId)
        {
            var order = OpenOrder(GetOrder(orderNumber));
            order.Items.Add(new OrderItem { Product = new Product { Number = code, Name = name, TaxId = taxId }, Amount = amount, Price = price });
            restaurant.SaveOrder(order, terminal.Id, EntityEventType.Updated);
        }

        public void RemoveItem(int orderNumber, string code)
        {
            var order = OpenOrder(GetOrder(orderNumber));
            order.Items.Where(item => item.Product.Number == code).ToList().ForEach(item => item.Deleted = true);
            restaurant.SaveOrder(order, terminal.Id, EntityEventType.Updated);
        }

        public void LeaveOrder()
        {
            editedOrderId = null;
            screenChanged.OnNext(new MainScreen());
        }

        public void MoveOrder(int orderNumber, int table)
        {
            var order = GetOrder(orderNumber);
            order.Tables = new List<Table> { new Table { Number = table, Section = restaurant.Hall } };
            restaurant.SaveOrder(order, terminal.Id, EntityEventType.Updated);
        }

        public void DeleteOrder(int orderNumber)
        {
            var order = GetOrder(orderNumber);
            beforeDeleteOrder.OnNext((order, CurrentUser));
            order.Status = OrderStatus.Deleted;
            restaurant.SaveOrder(order, terminal.Id, EntityEventType.Updated);
        }

        /// <summary>Prints the order's bill; without the check (a reprint) the before-bill notification is not raised.</summary>
        public void Bill(int orderNumber, bool check = true)
        {
            var order = GetOrder(orderNumber);
            try
            {
                if (check)
                    beforeOrderBill.OnNext((order, CurrentUser, this, null));
            }
            catch (OperationCanceledException exception)
            {
                Output("BILL CANCELLED: " + exception.Message);
                return;
            }
            var document = billChequePrinting.Invoke(order.Id).Where(cheque => cheque?.BeforeHeader != null).Select(cheque => cheque.BeforeHeader).ToList();
            document.Add(new XElement("center", "BILL #" + order.Number));
            document.AddRange(order.Items.Where(item => !item.Deleted).Select(item =>
                new XElement("pair", new XAttribute("left", $"{item.Amount} x {item.Product.Name}"), new XAttribute("right", (item.Amount * item.Price).ToString("F2")))));
            document.Add(new XElement("pair", new XAttribute("left", "TOTAL"), new XAttribute("right", order.ResultSum.ToString("F2"))));
            Print(document);
            order.Status = OrderStatus.Bill;
            restaurant.SaveOrder(order, terminal.Id, EntityEventType.Updated);
        }

        /// <summary>
        /// Pays the order through the cash register: parts by fiscal payment id, a part without sum taking the rest
        /// (cash rounded by the rounding handler); a prepayment leaves the order open.
        /// </summary>
        public void Pay(int orderNumber, (int fiscalId, decimal? sum)[] parts, bool isRefund, bool isPrepayment)
        {
            var order = GetOrder(orderNumber);
            var task = new ChequeTask { OrderId = order.Id, IsRefund = isRefund, Cashier = CurrentUser, PrepaymentId = isPrepayment ? Guid.NewGuid() : (Guid?)null };
            var payments = order.Payments.Where(payment => payment.IsPrepay).ToList();
            if (!isPrepayment)
                task.Sales.AddRange(order.Items.Where(item => !item.Deleted).Select(item => new ChequeSale
                    { ProductCode = item.Product.Number, Name = item.Product.Name, Amount = item.Amount, Price = item.Price, TaxId = item.Product.TaxId }));
            foreach (var part in parts.OrderBy(part => part.sum == null))
            {
                var type = new PaymentType { FiscalId = part.fiscalId, Kind = part.fiscalId <= 2 ? PaymentTypeKind.Cash : part.fiscalId == 4 ? PaymentTypeKind.Card : PaymentTypeKind.Other };
                type.Name = type.Kind.ToString();
                var item = new PaymentItem { Type = type, Sum = part.sum ?? order.ResultSum - payments.Sum(payment => payment.Sum) };
                payments.Add(item);
                if (part.sum == null && type.Kind == PaymentTypeKind.Cash && RoundingHandler != null)
                    item.Sum += RoundingHandler(new Order { Items = order.Items, Payments = payments });
            }
            task.Payments.AddRange(payments.Select(payment => new ChequePayment
            {
                FiscalPaymentTypeId = payment.Type.FiscalId, Name = payment.Type.Name, Sum = payment.Sum,
                IsCash = payment.Type.Kind == PaymentTypeKind.Cash, PrepaymentId = payment.IsPrepay && !isPrepayment ? payment.Id : (Guid?)null
            }));
            if (Run(() => CashRegister.DoCheque(task, null)))
            {
                if (isPrepayment)
                    order.Payments.Add(new PaymentItem { Id = task.PrepaymentId.Value, Type = payments.Last().Type, Sum = payments.Sum(payment => payment.Sum), IsPrepay = true });
                else
                    order.Status = OrderStatus.Closed;
                restaurant.SaveOrder(order, terminal.Id, EntityEventType.Updated);
            }
        }

        public bool PayIn(decimal sum) => Run(() => CashRegister.PayIn(sum, CurrentUser));
        public bool PayOut(decimal sum) => Run(() => CashRegister.PayOut(sum, CurrentUser));
        public bool XReport() => Run(() => CashRegister.DoXReport(CurrentUser));
        public bool ZReport() => Run(() => CashRegister.DoZReport(CurrentUser));

        private bool Run(Action action)
        {
            try
            {
                if (CashRegister == null)
                    throw new InvalidOperationException("no cash register on this terminal");
                action();
                return true;
            }
            catch (Exception exception)
            {
                Output("ERROR: " + exception.Message);
                return false;
            }
        }

        private Order GetOrder(int number)
        {
            return restaurant.GetOrder(number) ?? throw new ArgumentException("no order #" + number);
        }

        private Order OpenOrder(Order order)
        {
            if (editedOrderId != order.Id)
            {
                editedOrderId = order.Id;
                screenChanged.OnNext(order is DeliveryOrder ? (IScreen)new DeliveryOrderEditScreen { Order = order } : new OrderEditScreen { Order = order });
            }
            return order;
        }

        public void NotifyOrderChanged(Order order, EntityEventType eventType)
        {
            try
            {
                orderChanged.OnNext(new EntityChangedEventArgs<IOrder>(order, eventType));
            }
            catch (Exception exception)
            {
                Error("A plug-in failed on an order change", exception);
            }
        }

        #endregion

        #region IOperationService

        public ITerminal GetHostTerminal() => terminal;
        public ITerminalsGroup GetHostTerminalsGroup() => restaurant.Group;
        public IRestaurant GetHostRestaurant() => restaurant.Info;

        public IEnumerable<IPointOfSale> GetHostTerminalPointsOfSale()
        {
            return terminal.Equals(restaurant.Group.MainTerminal) ? new IPointOfSale[] { new PointOfSale { Number = 1 } } : new IPointOfSale[0];
        }

        public IOrder GetOrderById(Guid orderId) => TryGetOrderById(orderId) ?? throw new ArgumentException("no order " + orderId);
        public IOrder TryGetOrderById(Guid orderId) => restaurant.GetOrder(orderId);

        public IEnumerable<IOrder> GetOrders(bool includeDeleted, bool includeClosed)
        {
            return restaurant.GetOrders().Where(order => (includeDeleted || order.Status != OrderStatus.Deleted) && (includeClosed || order.Status != OrderStatus.Closed));
        }

        public IUser GetUserById(Guid userId) => restaurant.GetUser(userId);

        /// <summary>The front holds no licence for the plug-in's module: the check always refuses.</summary>
        private void CheckLicense(string feature)
        {
            throw new LicenseRestrictionException($"Module {moduleId} is not licensed: {feature} refused");
        }

        public IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory)
        {
            CheckLicense("cash register factory " + factory.CodeName);
            return Disposable.Empty;
        }

        public IDisposable RegisterCustomRoundingHandler(Func<IOrder, decimal> handler)
        {
            CheckLicense("custom rounding handler");
            return Disposable.Empty;
        }

        public IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName,
            Func<(TRequest request, ITerminal caller), TResponse> handler, SerializationBinder binder, TimeSpan? timeout)
        {
            handlers[(serviceName, operationName)] = (bytes, caller) => Serialize(handler(((TRequest)Deserialize(bytes, binder), caller)));
            restaurant.RegisterOperation(terminal.Id, serviceName, operationName, this);
            return Disposable.Create(() => restaurant.UnregisterOperation(terminal.Id, serviceName, operationName));
        }

        public TResponse CallExternalOperation<TRequest, TResponse>(int moduleId, string serviceName, string operationName,
            TRequest request, ITerminal terminal, SerializationBinder binder = null, TimeSpan? timeout = null)
        {
            var target = terminal ?? this.terminal;
            return (TResponse)Deserialize(restaurant.CallOperation(target.Id, serviceName, operationName, Serialize(request), this.terminal), binder);
        }

        public byte[] InvokeOperation(string serviceName, string operationName, byte[] request, Terminal caller)
        {
            try
            {
                return handlers[(serviceName, operationName)](request, caller);
            }
            catch (Exception exception)
            {
                throw new ExternalOperationCallingException(ExternalOperationCallingExceptionReason.Failed, exception.GetType().Name + ": " + exception.Message);
            }
        }

        private static byte[] Serialize(object value)
        {
            if (value == null)
                return null;
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        private static object Deserialize(byte[] bytes, SerializationBinder binder)
        {
            if (bytes == null)
                return null;
            using (var stream = new MemoryStream(bytes))
                return new BinaryFormatter { Binder = binder }.Deserialize(stream);
        }

        public IDisposable AddStatusBarInfo(string text, bool isError, int priority, double width)
        {
            Output("STATUS BAR: " + text);
            return Disposable.Create(() => Output("STATUS BAR cleared: " + text));
        }

        public ICredentials AuthenticateByPin(string pin) => throw new AuthenticationException("no user with this pin");

        /// <summary>Renders the document markup as plain text lines on the terminal's output.</summary>
        public void Print(IEnumerable<XElement> document)
        {
            Output("+" + new string('=', Width));
            foreach (var line in document.SelectMany(Render))
                Output("|" + line);
            Output("+" + new string('=', Width));
        }

        private static IEnumerable<string> Render(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "center":
                    return new[] { element.Value.PadLeft((Width + element.Value.Length) / 2) };
                case "right":
                    return new[] { element.Value.PadLeft(Width) };
                case "pair":
                    var left = (string)element.Attribute("left");
                    var right = (string)element.Attribute("right");
                    return new[] { left + (" " + right).PadLeft(Width - left.Length) };
                case "line":
                    return new[] { new string('-', Width) };
                case "np":
                    return new[] { string.Empty };
                case "table":
                    var cells = element.Element("cells").Elements().Select(cell => cell.Value).ToList();
                    return new[] { cells[0].PadRight(8) + string.Concat(cells.Skip(1).Select(cell => cell.PadLeft((Width - 8) / 3))) };
                default:
                    return element.HasElements ? element.Elements().SelectMany(Render) : new[] { element.Value };
            }
        }

        #endregion

        #region INotificationService

        public IObservable<IUser> CurrentUserChanged => currentUserChanged;
        public IObservable<IEnumerable<IUser>> UserSessionChanged => userSessionChanged;
        public IObservable<IScreen> ScreenChanged => screenChanged;
        public IObservable<EntityChangedEventArgs<IOrder>> OrderChanged => orderChanged;
        public IObservable<(IOrder order, IUser user)> BeforeDeleteOrder => beforeDeleteOrder;
        public IObservable<(IOrder order, IUser user, IOperationService operations, IViewManager viewManager)> BeforeOrderBill => beforeOrderBill;
        public IHook<Guid, BillCheque> BillChequePrinting => billChequePrinting;

        private sealed class Hook<TArg, TResult> : IHook<TArg, TResult>
        {
            private readonly List<Func<TArg, TResult>> subscribers = new List<Func<TArg, TResult>>();

            public IDisposable Subscribe(Func<TArg, TResult> handler)
            {
                subscribers.Add(handler);
                return Disposable.Create(() => subscribers.Remove(handler));
            }

            public List<TResult> Invoke(TArg arg) => subscribers.ToList().Select(subscriber => subscriber(arg)).ToList();
        }

        #endregion

        #region ILog, IIntegrationService

        public void Info(string message) => Output("[info] " + message);
        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));
        public void Warn(string message) => Output("[warn] " + message);
        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));
        public void Error(string message, Exception exception = null) => Output("[error] " + message + (exception == null ? string.Empty : " " + exception.Message));
        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));

        public string GetConfigsDirectoryPath() => Directory.CreateDirectory(Path.Combine(restaurant.RunDirectory, terminal.Name, "config")).FullName;
        public string GetDataStorageDirectoryPath() => Path.Combine(restaurant.RunDirectory, terminal.Name, "data");
        public string GetApplicationVersion() => "front stand-in 1.0";

        #endregion
    }
}
