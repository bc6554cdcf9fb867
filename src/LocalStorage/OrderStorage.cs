/*
 * Keeps local state in a SQL Server Compact file: orders with their state, a queue of operations
 * cached as JSON, blocked terminal ids and prepayment records. Constructing OrderStorage builds
 * the file path and connection string, then either patches the Orders columns of an existing file
 * or creates a new database, so later calls find the schema in place. Each public method opens its
 * own StorageDataContext, forwards to it and disposes it, so no connection stays open between
 * calls. An order is kept as a DecomposedOrder serialized to JSON in a single text column, and the
 * Decomposed types compare by content.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using FDM.Client;
using Newtonsoft.Json;

namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
    /// <summary>
    /// Bundles the POS event, the POS info and the local signing result; Serializable so runtime
    /// serializers accept the type.
    /// </summary>
    [Serializable]
    public sealed class BillChequeData
    {
        //kassa
        public PosEvent PosEvent;
        
        public PosInfo PosInfo;

       public LocalSignResult SignResult;
    }

    /// <summary>
    /// One queued operation: its JSON payload plus a type tag, which CacheOperation picks from the
    /// payload's compile-time type.
    /// </summary>
    [Table(Name = "CachedOperations")]
    class CachedOperationsEntityItem
    {
        /// <summary>
        /// NText holds JSON of any length; UpdateCheck.Never keeps this column out of the
        /// concurrency check that LINQ to SQL adds to update and delete statements.
        /// </summary>
        [Column(Name = "Operation", DbType = "NText", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        public string OperationData;

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        public CachedOperationType OperationType { get; set; }

        public CachedOperationsEntityItem()
        { }

        /// <summary>
        /// A new Guid per instance, so two operations with identical payloads still get distinct
        /// keys and can be removed one at a time.
        /// </summary>
        public CachedOperationsEntityItem(string operationData, CachedOperationType operationType)
        {
            Id = Guid.NewGuid();
            OperationData = operationData;
            OperationType = operationType;
        }
    }
    /// <summary>
    /// Content snapshot of an order; it is stored as JSON in the Orders.Order column through
    /// OrderStateEntityItem.Order.
    /// </summary>
    public class DecomposedOrder
    {
        public readonly Guid BraratroOrderId;
        public readonly List<DecomposedSaleLine> Sales;
        public readonly List<DecomposedPaymentLine> Payments;
        public readonly decimal TotalSum;

        public DecomposedOrder(Guid braratroOrderId, decimal totalSum)
        {
            this.BraratroOrderId = braratroOrderId;
            Sales = new List<DecomposedSaleLine>();
            Payments = new List<DecomposedPaymentLine>();
            TotalSum = totalSum;
        }

        protected bool Equals(DecomposedOrder other)
        {
            // SequenceEqual compares position by position, so the same lines in a different order
            // make two orders unequal.
            return BraratroOrderId.Equals(other.BraratroOrderId) && Sales.SequenceEqual(other.Sales) && Payments.SequenceEqual(other.Payments) && TotalSum == other.TotalSum;
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow int; unchecked wraps the value instead of throwing,
            // even under a checked build.
            unchecked
            {
                var hashCode = this.BraratroOrderId.GetHashCode();
                // Aggregate starts from 0 and folds lines in order, matching the order-sensitive
                // Equals; an empty list contributes 0, and a single line with hash h gives
                // (0*397)^h = h.
                hashCode = (hashCode * 397) ^ (this.Sales != null ? this.Sales.Aggregate(0, (hash, line) => (hash * 397) ^ line.GetHashCode()) : 0);
                hashCode = (hashCode * 397) ^ (this.Payments != null ? this.Payments.Aggregate(0, (hash, line) => (hash * 397) ^ line.GetHashCode()) : 0);
                hashCode = (hashCode * 397) ^ TotalSum.GetHashCode();
                return hashCode;
            }
        }

        public override bool Equals(object o)
        {
            if (o is null) return false;
            if (ReferenceEquals(this, o)) return true;
            // The exact-type check means a subclass instance never equals a base instance, which
            // keeps Equals symmetric.
            if (o.GetType() != GetType()) return false;
            return Equals((DecomposedOrder) o);
        }
    }

    /// <summary>
    /// Sale line compared on all four fields; string == is ordinal, so product codes differing only
    /// in case are different lines.
    /// </summary>
    public class DecomposedSaleLine
    {
        public readonly string ProductCode;
        public readonly string Name;
        public readonly decimal Quantity;
        public readonly decimal Price;

        public DecomposedSaleLine(string productCode, string name, decimal quantity, decimal price)
        {
            this.ProductCode = productCode;
            this.Name = name;
            this.Quantity = quantity;
            this.Price = price;
        }

        protected bool Equals(DecomposedSaleLine other)
        {
            return ProductCode == other.ProductCode && Name == other.Name && Quantity == other.Quantity && Price == other.Price;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DecomposedSaleLine) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null code or name hashes as 0, so lines missing text can still go into hashed
                // collections.
                var hashCode = ProductCode != null ? ProductCode.GetHashCode() : 0;
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Quantity.GetHashCode();
                hashCode = (hashCode * 397) ^ Price.GetHashCode();
                return hashCode;
            }
        }
    }

    /// <summary>
    /// Two payments with the same type and amount are equal and indistinguishable inside
    /// DecomposedOrder.Payments comparisons.
    /// </summary>
    public class DecomposedPaymentLine
    {
        public readonly PaymentTypeEnum PaymentType;
        public readonly decimal Amount;

        public DecomposedPaymentLine(PaymentTypeEnum paymentType, decimal amount)
        {
            this.PaymentType = paymentType;
            this.Amount = amount;
        }

        protected bool Equals(DecomposedPaymentLine other)
        {
            return PaymentType == other.PaymentType && Amount == other.Amount;
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DecomposedPaymentLine) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((int) PaymentType * 397) ^ Amount.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Receipt document as cached by CacheOperation, where it is tagged
    /// CachedOperationType.PosEvent; a bare PosEvent gets the pro forma tag instead.
    /// </summary>
    public sealed class DoChequeData
    {
        //kassa
        public PosEvent PosEvent;

        //documents
        public List<SaleLineData> SaleData;
        public List<PaymentData> Payments;

        public int DocumentNumber;
        public string CashierName;
        public Guid? RestaurantSectionId;
    }

    public sealed class PaymentData
    {
        public string Name;
        public decimal Sum;

        /// <summary>
        /// Parameterless constructor for serializers that create the object and then set fields.
        /// </summary>
        public PaymentData()
        {
        }

        public PaymentData(string name, decimal sum)
        {
            this.Name = name;
            this.Sum = sum;
        }
    }

    /// <summary>
    /// One row per order, keyed by BraratroOrderId; the separate Id column is not part of the key.
    /// </summary>
    [Table(Name = "Orders")]
    class OrderStateEntityItem
    {

        /// <summary>
        /// Stored in the State column as its underlying number: Open is 0 and Finished is 1.
        /// </summary>
        public enum OrderState
        {
            Open,
            Finished
        }

        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid BraratroOrderId { get; set; }

        /// <summary>
        /// Required but not part of the key, so it can change without creating a new row.
        /// </summary>
        [Column(CanBeNull = false)]
        public Guid Id { get; set; }

        [Column(CanBeNull = false)]
        [System.ComponentModel.DefaultValue(false)]
        public OrderState State { get; set; }


        /// <summary>
        /// order and orderInternal hold the same data in two forms; each property setter refreshes
        /// the other form, so whichever setter ran last decides both.
        /// </summary>
        private DecomposedOrder order;

        private string orderInternal;

        /// <summary>
        /// LINQ to SQL maps this private property to the column named Order; loading a row calls
        /// the setter, which deserializes the JSON, and saving reads the getter.
        /// </summary>
        [Column(Name = "Order", DbType = "NText", UpdateCheck = UpdateCheck.Never, CanBeNull = true)]
        private string OrderInternal
        {
            get
            {
                return orderInternal;
            }
            set
            {
                orderInternal = value;
                // A NULL or blank column value yields a null Order instead of a JSON parse error;
                // rows that existed before ResolveAddedColumn added this NText column read back as
                // NULL.
                order = string.IsNullOrWhiteSpace(orderInternal)
                    ? null
                    : JsonConvert.DeserializeObject<DecomposedOrder>(value);
            }
        }

        public DecomposedOrder Order
        {
            get
            {
                return order;
            }
            set
            {
                order = value;
                // A null Order is saved as an empty string, which the OrderInternal setter turns
                // back into null, so null survives a round trip.
                orderInternal = order != null
                    ? JsonConvert.SerializeObject(order)
                    : string.Empty;
            }
        }


        public OrderStateEntityItem()
        { }

        /// <summary>
        /// Order is assigned through its property so the JSON text is ready before the entity is
        /// inserted.
        /// </summary>
        public OrderStateEntityItem(Guid id, Guid braratroOrderId, DecomposedOrder order, OrderState state)
        {
            this.Id = id;
            this.BraratroOrderId = braratroOrderId;
            this.Order = order;
            this.State = state;
        }
    }

    /// <summary>
    /// Facade over StorageDataContext; the constructor must succeed before any other member is
    /// used, because it sets the connection string and prepares the schema.
    /// </summary>
    internal sealed class OrderStorage
    {
        private static readonly ILog Log = PluginContext.Log;

        /// <summary>
        /// {0} receives the full .sdf path in PrepareEnvironment; Max Database Size is in
        /// megabytes, Default Lock Timeout in milliseconds (300000 is five minutes) and Flush
        /// interval in seconds.
        /// </summary>
        private const string ConnectionStringFormat = "Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";
        private const string DbExtension = ".sdf";


        /// <summary>
        /// Fields that were added in database
        /// format: Field Name, (Type, Default Value)
        /// </summary>
        private static readonly Dictionary<string, (Type, string)> AddedFields = new Dictionary<string, (Type, string)>
        {
            {"Order", (typeof(string), "''") }
        };

        /// <summary>
        /// Fields that were removed from database
        /// </summary>
        private static readonly List<string> RemovedFields = new List<string>
        {
            "ItemsCounter",
            "PaymentsCounter",
            "TotalSum"
        };


        /// <summary>
        /// With DbName and DbExtension this is always OrderStorage.sdf.
        /// </summary>
        private string DbFileName => DbName + DbExtension;

        private string DatabaseFileFullPath { get; set; }

        private string connectionString;

        private string storageFolderPath;
        /// <summary>
        /// Built once on first read as &lt;data storage root&gt;\&lt;assembly name&gt;, then cached
        /// in storageFolderPath.
        /// </summary>
        private string StorageFolderPath
        {

            get
            {
                if (string.IsNullOrEmpty(storageFolderPath))
                    storageFolderPath = Path.Combine(RootFolderName, SubFolderName);
                return storageFolderPath;
            }
        }

        /// <summary>
        /// Order matters: the path, then the connection string, then CheckStorageFolder, because
        /// CheckStorageFolder and every GetDataContext call read both values.
        /// </summary>
        private void PrepareEnvironment()
        {
            DatabaseFileFullPath = Path.Combine(StorageFolderPath, DbFileName);
            Log.InfoFormat("Path to db: {0}", DatabaseFileFullPath);
            connectionString = string.Format(ConnectionStringFormat, DatabaseFileFullPath);
            Log.InfoFormat("Connection string: {0}", connectionString);

            Log.Info("Check and open db..");
            CheckStorageFolder();
            Log.Info("Db opened");
        }

        private static string DbName => "OrderStorage";
        /// <summary>
        /// Read from the plugin integration on every access rather than cached.
        /// </summary>
        private static string RootFolderName => PluginContext.Integration.GetDataStorageDirectoryPath();
        /// <summary>
        /// The assembly's simple name, so renaming the assembly points the storage at a different,
        /// empty folder.
        /// </summary>
        private string SubFolderName => GetType().Assembly.GetName().Name;

        /// <summary>
        /// Does file and schema work, so construction can throw on I/O or SQL errors.
        /// </summary>
        public OrderStorage()
        {
            PrepareEnvironment();
        }

        /// <summary>
        /// Creates a new connection on each call; callers wrap the context in using so it is
        /// disposed after one operation.
        /// </summary>
        private StorageDataContext GetDataContext()
        {
            return new StorageDataContext(new SqlCeConnection(connectionString));
        }
        /// <summary>
        /// Rejects a null connection before the context is built.
        /// </summary>
        private StorageDataContext GetDataContext(SqlCeConnection connection)
        {
            if (connection == null)
                throw new ArgumentNullException(nameof(connection));
            else
                return new StorageDataContext(connection);
        }

        /// <summary>
        /// The entity is returned after its context is disposed; its Order was already deserialized
        /// by the OrderInternal setter while loading, so reading Order later needs no open context.
        /// </summary>
        public OrderStateEntityItem GetOrderState(Guid braratroOrderId)
        {
            using (var context = GetDataContext())
            {
                return context.GetOrderState(braratroOrderId);
            }
        }

        /// <summary>
        /// Like every public method below, this opens a context for one call only and disposes it
        /// before returning, even when the call throws.
        /// </summary>
        public void UpdateOrder(Guid braratroOrderId, DecomposedOrder order, OrderStateEntityItem.OrderState state)
        {
            using (var context = this.GetDataContext())
            {
                context.UpdateOrder(braratroOrderId, order, state);
            }
        }

        public void UpdateOrderState(Guid braratroOrderId, OrderStateEntityItem.OrderState state)
        {
            using (var context = GetDataContext())
            {
                context.UpdateOrderState(braratroOrderId, state);
            }
        }

        public void RemoveFinishedOrders()
        {
            using (var context = GetDataContext())
            {
                context.RemoveFinishedOrders();
            }
        }

        public void UpdateClosingOrderState(Guid braratroOrderId, List<ExtendedPosEvent> closingEvents)
        {
            using (var context = GetDataContext())
            {
                context.UpdateClosingOrderState(braratroOrderId, closingEvents);
            }
        }

        public List<ExtendedPosEvent> GetClosingOrderState(Guid braratroOrderId)
        {
            using (var context = GetDataContext())
            {
                return context.GetClosingOrderState(braratroOrderId);
            }
        }

        public void RemoveClosingOrderState(Guid braratroOrderId)
        {
            using (var context = GetDataContext())
            {
                context.RemoveClosingOrderState(braratroOrderId);
            }
        }

        /// <summary>
        /// Chooses the tag by the compile-time T, not the runtime type: a DoChequeData gets the
        /// PosEvent tag, a PosEvent gets PosEventProForma, and any T outside the four listed types
        /// is not stored, with no error.
        /// </summary>
        public void CacheOperation<T>(T operation) where T : class
        {
            using (var context = GetDataContext())
            {
                if (typeof(T) == typeof(DrawerInOutEvent))
                    context.CacheOperation(CachedOperationType.CashInOut, JsonConvert.SerializeObject(operation));
                else if (typeof(T) == typeof(PosEvent))
                    context.CacheOperation(CachedOperationType.PosEventProForma, JsonConvert.SerializeObject(operation));
                else if (typeof(T) == typeof(DoChequeData))
                    context.CacheOperation(CachedOperationType.PosEvent, JsonConvert.SerializeObject(operation));
                else if (typeof(T) == typeof(ClockOnOffEvent))
                    context.CacheOperation(CachedOperationType.ClockOnOffEvent, JsonConvert.SerializeObject(operation));
            }
        }

        /// <summary>
        /// Pairs with GetFirstCachedOperation and RemoveCachedOperation: each runs in its own
        /// context, so an item read here stays in the table until it is removed by Id.
        /// </summary>
        public bool ContainsCachedOperations()
        {
            using (var context = GetDataContext())
            {
                return context.ContainsCachedOperations();
            }
        }

        public CachedOperationsEntityItem GetFirstCachedOperation()
        {
            using (var context = GetDataContext())
            {
                return context.GetFirstCachedOperation();
            }
        }

        /// <summary>
        /// Removes by the Guid generated in the CachedOperationsEntityItem constructor.
        /// </summary>
        public void RemoveCachedOperation(Guid id)
        {
            using (var context = GetDataContext())
            {
                context.RemoveCachedOperation(id);
            }
        }

        /// <summary>
        /// The terminal id becomes the primary key of a BlockedTerminals row.
        /// </summary>
        public void AddBlockedTerminal(Guid terminalId)
        {
            using (var context = GetDataContext())
            {
                context.AddBlockedTerminal(terminalId);
            }
        }

        public List<Guid> GetBlockedTerminalsList()
        {
            using (var context = GetDataContext())
            {
                return context.GetBlockedTerminalsList();
            }
        }

        public void RemoveBlockedTerminal(Guid terminalId)
        {
            using (var context = GetDataContext())
            {
                context.RemoveBlockedTerminal(terminalId);
            }
        }

        /// <summary>
        /// Reads three members of prepaymentData, so a null argument throws NullReferenceException
        /// before any database work.
        /// </summary>
        public void UpdatePrepaymentData(Guid orderId, PrepaymentInfo prepaymentData)
        {
            using (var context = GetDataContext())
            {
                context.UpdatePrepaymentData(orderId, prepaymentData.PrepaymentId, prepaymentData.PrepaymentRegisterId, prepaymentData.ProductName);
            }
        }

        /// <summary>
        /// Age limit in days, 30 unless the caller passes another value.
        /// </summary>
        public void RemoveOldPrepaymentData(int daysLimit = 30)
        {
            using (var context = GetDataContext())
            {
                context.RemoveOldPrepaymentData(daysLimit);
            }
        }

        /// <summary>
        /// A null result from the context stays null rather than becoming an empty list; note that
        /// PrepaymentInfo takes (id, product name, register id), an order different from the one
        /// UpdatePrepaymentData passes on.
        /// </summary>
        public List<PrepaymentInfo> GetPrepaymentRegisterId(Guid orderId)
        {
            using (var context = GetDataContext())
            {
                var prepaymentItems = context.GetPrepaymentRegisterId(orderId);
                return prepaymentItems?.Select(prepaymentItem => new PrepaymentInfo(prepaymentItem.PrepaymentId, prepaymentItem.ProductName, prepaymentItem.PrepaymentRegisterId)).ToList();
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder exists; the root is created first so the
        /// subfolder has a parent.
        /// </summary>
        private void CheckStorageFolder()
        {
            Directory.CreateDirectory(RootFolderName);
            Directory.CreateDirectory(StorageFolderPath);

            // An existing file gets only its columns patched, while a missing file gets a new
            // database built from the current mapping, which needs no patching.
            if (File.Exists(DatabaseFileFullPath))
            {
                ResolveColumns();
            }
            else
            {
                RecreateDatabaseAndTryRestoreDatabaseData();
            }
        }

        /// <summary>
        /// This function should be used before any table usage.
        /// It fixes possible difference between the current state of database and created one
        /// </summary>
        private void ResolveColumns()
        {
            // Added columns are handled before removed ones; each step checks INFORMATION_SCHEMA
            // first, so running this on every start does no harm.
            using (var context = GetDataContext())
            {
                foreach (var field in AddedFields)
                    ResolveAddedColumn(context, field.Key, SqlHelper.GetDbType(field.Value.Item1), field.Value.Item2);

                foreach (var field in RemovedFields)
                    ResolveRemovedColumn(context, field);
            }
        }

        private void ResolveAddedColumn(System.Data.Linq.DataContext context, string columnName, SqlDbType sqlType, string defaultValue)
        {
            // COUNT is 0 when the column is absent; ExecuteQuery sends {0} as a parameter, while
            // the ALTER text is concatenated from the fixed AddedFields entries.
            if (context.ExecuteQuery<int>("SELECT COUNT(COLUMN_NAME) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Orders' AND COLUMN_NAME = {0}", columnName).First() == 0) 
            {
                // sqlType.ToString() gives the enum name as the SQL type; for Order this runs
                // ALTER TABLE Orders ADD [Order] NText with no default, while an int field with
                // default 0 would get Int NOT NULL DEFAULT 0; brackets are needed because Order is
                // a reserved word.
                context.ExecuteCommand("ALTER TABLE Orders ADD [" + columnName + "] " + sqlType.ToString() + (sqlType == SqlDbType.NText ? string.Empty : " NOT NULL DEFAULT " + defaultValue));
            }
        }

        private void ResolveRemovedColumn(System.Data.Linq.DataContext context, string columnName)
        {
            // A count of 1 means the column still exists and must be dropped to match the mapping.
            if (context.ExecuteQuery<int>("SELECT COUNT(COLUMN_NAME) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = 'Orders' AND COLUMN_NAME = {0}", columnName).First() == 1)
            {
                context.ExecuteCommand("ALTER TABLE Orders DROP COLUMN [" + columnName + "]");
            }
        }

        /// <summary>
        /// Runs only when the .sdf file is missing; CreateDatabase builds the tables from the
        /// context's mapping attributes, so a new file already has the current columns.
        /// </summary>
        private void RecreateDatabaseAndTryRestoreDatabaseData()
        {
            Log.Info("Started restoring DB");
            using (var recreationContext = GetDataContext(new SqlCeConnection(connectionString)))
            {
                Log.Info("Creating clean DB");
                recreationContext.Connection.Close();
                recreationContext.DeleteDatabase();
                recreationContext.CreateDatabase();
            }            
        }
    }
}
