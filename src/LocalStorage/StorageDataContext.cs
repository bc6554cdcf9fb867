/*
 * Gives typed access to five tables in a SQL Server Compact database through LINQ to SQL. Write
 * methods look rows up by key, then insert, change or delete tracked entities, and call
 * SubmitChanges so those edits reach the database. Every public method runs its work through
 * ExecuteDatabaseOperation. That helper logs the full exception chain and replaces any failure
 * with a plain exception whose message is fixed, so callers see one error type while the details
 * stay in the log.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.SqlServerCe;
using System.Linq;

namespace Brarovo.Front.Api.BoiteNoire.LocalStorage
{
  /// <summary>
  /// The database context
  /// </summary>
  internal sealed class StorageDataContext : DataContext
  {
    /// <summary>
    /// Each property asks the context for the table of its entity type on every access; queries
    /// built on these tables run against the database only when they are enumerated.
    /// </summary>
    private Table<OrderStateEntityItem> OrderState { get { return GetTable<OrderStateEntityItem>(); } }
    private Table<CachedOperationsEntityItem> CachedOperations { get { return GetTable<CachedOperationsEntityItem>(); } }
    private Table<BlockedTerminalsEntityItem> BlockedTerminals { get { return GetTable<BlockedTerminalsEntityItem>(); } }
    private Table<ClosingOrderStateEntityItem> ClosingOrderState { get { return GetTable<ClosingOrderStateEntityItem>(); } }
    private Table<PrepaymentDataEntityItem> PrepaymentData { get { return GetTable<PrepaymentDataEntityItem>(); } }

    public StorageDataContext(SqlCeConnection fileOrServerOrConnection)
      : base(fileOrServerOrConnection) {}

    public void UpdateOrder(Guid braratroOrderId, DecomposedOrder order, OrderStateEntityItem.OrderState state)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // This is an upsert keyed by the order id. A missing row is
                                 // inserted with a fresh row id, while an existing row gets its
                                 // order and state replaced; SubmitChanges then writes the tracked
                                 // change.
                                 if (!OrderState.Any(item => item.BraratroOrderId == braratroOrderId))
                                 {
                                   var orderStateEntityItem = new OrderStateEntityItem(Guid.NewGuid(), braratroOrderId, order, state);
                                   OrderState.InsertOnSubmit(orderStateEntityItem);
                                 }
                                 else
                                 {
                                   var orderStateEntityItem = OrderState.First(item => item.BraratroOrderId == braratroOrderId);
                                   orderStateEntityItem.Order = order;
                                   orderStateEntityItem.State = state;
                                 }
                                 SubmitChanges();
                               });
    }

    public void UpdateOrderState(Guid braratroOrderId, OrderStateEntityItem.OrderState state)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // Unlike UpdateOrder, this leaves a missing order missing;
                                 // nothing is inserted.
                                 if (!OrderState.Any(item => item.BraratroOrderId == braratroOrderId))
                                 {
                                   return;
                                 }
                                 OrderState.First(item => item.BraratroOrderId == braratroOrderId).State = state;
                                 SubmitChanges();
                               });
    }

    public OrderStateEntityItem GetOrderState(Guid braratroOrderId)
    {
      // Returns null when no row has this order id.
      return ExecuteDatabaseOperation(() => OrderState.FirstOrDefault(item => item.BraratroOrderId == braratroOrderId));
    }

    public void RemoveFinishedOrders()
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // Every row in the Finished state is marked for deletion, and all
                                 // of them are removed in one SubmitChanges; when there are none,
                                 // nothing is written.
                                 var finishedOrders = OrderState.Where(item => item.State == OrderStateEntityItem.OrderState.Finished);
                                 foreach (var finishedOrder in finishedOrders)
                                 {
                                   OrderState.DeleteOnSubmit(finishedOrder);
                                 }
                                 SubmitChanges();
                               });
    }

    public void CacheOperation(CachedOperationType operationType, string operation)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // Each call appends a new row, even when the same operation
                                 // string is already cached.
                                 var cachedOperationsEntityItem = new CachedOperationsEntityItem(operation, operationType);
                                 CachedOperations.InsertOnSubmit(cachedOperationsEntityItem);
                                 SubmitChanges();
                               });
    }

    public bool ContainsCachedOperations()
    {
      return ExecuteDatabaseOperation(() => CachedOperations.Any());
    }

    public CachedOperationsEntityItem GetFirstCachedOperation()
    {
      // No ordering is applied, so the database decides which row comes back; the result is null
      // when the table is empty. Together with RemoveCachedOperation, a caller can take one row,
      // handle it and then remove it by Id.
      return ExecuteDatabaseOperation(() => CachedOperations.FirstOrDefault());
    }

    public void RemoveCachedOperation(Guid id)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // An unknown id is ignored rather than reported.
                                 var cachedOperation = CachedOperations.FirstOrDefault(item => item.Id == id);
                                 if (cachedOperation == null)
                                 {
                                   return;
                                 }
                                 CachedOperations.DeleteOnSubmit(cachedOperation);
                                 SubmitChanges();
                               });
    }

    public void AddBlockedTerminal(Guid terminalId)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // Adding a terminal that is already listed does nothing, so this
                                 // method never stores the same terminal id twice.
                                 if (BlockedTerminals.Any(item => item.TerminalId == terminalId))
                                 {
                                   return;
                                 }
                                 var blockedTerminalsEntityItem = new BlockedTerminalsEntityItem(terminalId);
                                 BlockedTerminals.InsertOnSubmit(blockedTerminalsEntityItem);
                                 SubmitChanges();
                               });
    }

    public List<Guid> GetBlockedTerminalsList()
    {
      // Returns an empty list when no terminal is blocked.
      return ExecuteDatabaseOperation(() => BlockedTerminals.Select(item => item.TerminalId).ToList());
    }

    public void RemoveBlockedTerminal(Guid terminalId)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // Removing a terminal that is not listed does nothing.
                                 var blockedTerminal = BlockedTerminals.FirstOrDefault(item => item.TerminalId == terminalId);
                                 if (blockedTerminal == null)
                                 {
                                   return;
                                 }
                                 BlockedTerminals.DeleteOnSubmit(blockedTerminal);
                                 SubmitChanges();
                               });
    }

    public void UpdateClosingOrderState(Guid braratroOrderId, List<ExtendedPosEvent> closingEvents)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 if (!ClosingOrderState.Any(item => item.BraratroOrderId == braratroOrderId))
                                 {
                                   var closingOrderStateItem = new ClosingOrderStateEntityItem(braratroOrderId, closingEvents);
                                   ClosingOrderState.InsertOnSubmit(closingOrderStateItem);
                                 }
                                 else
                                 {
                                   // Assigning ClosingEvents re-serializes the list into the
                                   // mapped JSON column, and that column change is what the change
                                   // tracker sees and writes.
                                   ClosingOrderState.First(item => item.BraratroOrderId == braratroOrderId).ClosingEvents = closingEvents;
                                 }
                                 SubmitChanges();
                               });
    }

    public void RemoveClosingOrderState(Guid braratroOrderId)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 if (!ClosingOrderState.Any(item => item.BraratroOrderId == braratroOrderId))
                                 {
                                   return;
                                 }
                                 var closingOrder = ClosingOrderState.First(item => item.BraratroOrderId == braratroOrderId);
                                 ClosingOrderState.DeleteOnSubmit(closingOrder);
                                 SubmitChanges();
                               });
    }

    public List<ExtendedPosEvent> GetClosingOrderState(Guid braratroOrderId)
    {
      // Returns null both when no row exists and when the stored JSON is blank, so callers cannot
      // tell the two cases apart.
      return ExecuteDatabaseOperation(() => !ClosingOrderState.Any(item => item.BraratroOrderId == braratroOrderId)
                                              ? null
                                              : ClosingOrderState.First(item => item.BraratroOrderId == braratroOrderId).ClosingEvents);
    }

    public void UpdatePrepaymentData(Guid orderId, Guid prepaymentId, string prepaymentRegisterId, string productName)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // The lookup uses the prepayment id alone, though the table key
                                 // also includes the order id. For an existing row only the
                                 // register id and update time change; the passed order id and
                                 // product name are ignored.
                                 if (!PrepaymentData.Any(item => item.PrepaymentId == prepaymentId))
                                 {
                                   var prepaymentDataEntityItem =
                                     new PrepaymentDataEntityItem(orderId, prepaymentId, prepaymentRegisterId, productName)
                                     { UpdateDateTime = DateTime.Now };
                                   PrepaymentData.InsertOnSubmit(prepaymentDataEntityItem);
                                 }
                                 else
                                 {
                                   var prepayment = PrepaymentData.First(item => item.PrepaymentId == prepaymentId);
                                   prepayment.PrepaymentRegisterId = prepaymentRegisterId;
                                   prepayment.UpdateDateTime = DateTime.Now;
                                 }
                                 SubmitChanges();
                               });
    }

    public void RemoveOldPrepaymentData(int daysLimit)
    {
      ExecuteDatabaseOperation(() =>
                               {
                                 // Days counts whole elapsed days and the test is strictly
                                 // greater. With daysLimit 30, a row 30 days and 23 hours old
                                 // stays, while one 31 days old is removed.
                                 var oldPrepayments =
                                   PrepaymentData.Where(prepayment => (DateTime.Now - prepayment.UpdateDateTime).Days > daysLimit);
                                 foreach (var prepayment in oldPrepayments)
                                 {
                                   PrepaymentData.DeleteOnSubmit(prepayment);
                                 }
                                 SubmitChanges();
                               });
    }

    public List<PrepaymentDataEntityItem> GetPrepaymentRegisterId(Guid orderId)
    {
      // Returns all prepayment rows of the order, or an empty list.
      return ExecuteDatabaseOperation(() => PrepaymentData.Where(item => item.OrderId == orderId).ToList());
    }

    /// <summary>
    /// Any exception thrown while func runs, including one raised by query execution inside it, is
    /// logged with its chain and then replaced; the original is not attached as the inner
    /// exception.
    /// </summary>
    private static T ExecuteDatabaseOperation<T>(Func<T> func)
    {
      try
      {
        return func();
      }
      catch (Exception ex)
      {
        Log.ErrorFormat("Database operation failed: {0}", ExceptionMessages(ex));
        throw new Exception("Database Error");
      }
    }

    /// <summary>
    /// Applies the same wrapping to work that returns nothing; the lambdas above that use bare
    /// return statements bind to this overload.
    /// </summary>
    private static void ExecuteDatabaseOperation(Action action)
    {
      try
      {
        action();
      }
      catch (Exception ex)
      {
        Log.ErrorFormat("Database operation failed: {0}", ExceptionMessages(ex));
        throw new Exception("Database Error");
      }
    }

    private static string ExceptionMessages(Exception ex)
    {
      // Joins the ToString text of the exception and then of each inner exception in turn,
      // separated by two spaces; the recursion stops at the innermost one.
      return ex.InnerException == null ? ex.ToString() : ex + "  " + ExceptionMessages(ex.InnerException);
    }

    private static ILog Log
    {
      get
      {
        // Reads PluginContext.Log on each access instead of holding a reference.
        return PluginContext.Log;
      }
    }
  }
}
