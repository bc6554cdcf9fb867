/*
 * Collects successive snapshots of one order during an edit session and hands them to a callback
 * when the session ends. The constructor stores the first snapshot, and OnNext appends later
 * snapshots with the same Id until OnComplete runs. OnComplete may append a freshly fetched final
 * state before sending the list with the user and the new-order flag. The expected order is
 * construction, any number of OnNext calls, then OnComplete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Brarovo.Front.Api.BoiteNoire.Contracts;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.BoiteNoire.Helpers
{
  internal sealed class OrderChangesCollector
  {
    private readonly IUser user;
    private readonly bool isNewOrder;
    /// <summary>
    /// The constructor always adds the initial state, so this list is never empty and First() in
    /// OrderId and IsDeliveryOrder cannot throw.
    /// </summary>
    private readonly List<IOrder> states = new List<IOrder>();
    private bool isCompleted;
    public Guid OrderId { get { return states.First().Id; } }

    public bool IsDeliveryOrder { get { return states.First() is IDeliveryOrder; } }

    public OrderChangesCollector(IOrder initialState, IUser user, bool isNewOrder)
    {
      if (initialState == null)
      {
        throw new ArgumentNullException("initialState");
      }
      if (user == null)
      {
        throw new ArgumentNullException("user");
      }

      PluginContext.Log.Info(string.Format("Starting edit session for {0} order #{1} ({2}) rev {3}", isNewOrder ? "new" : "existing", initialState.Number, initialState.Id, initialState.Revision));

      this.user = user;
      this.isNewOrder = isNewOrder;
      AddState(initialState);
    }

    private void AddState(IOrder order)
    {
      states.Add(order);
    }

    public void OnNext(IOrder currentState)
    {
      if (currentState == null)
      {
        throw new ArgumentNullException("currentState");
      }
      // Snapshots that arrive after completion, or that belong to a different order, are dropped
      // silently.
      if (isCompleted || currentState.Id != OrderId)
      {
        return;
      }

      AddState(currentState);
    }

    public void OnComplete(Action<OrderEditSessionData> sendChanges)
    {
      if (sendChanges == null)
      {
        throw new ArgumentNullException("sendChanges");
      }

      isCompleted = true;
      // An existing order with only its initial snapshot has nothing to report, while a new order
      // is sent even with a single snapshot.
      if (!isNewOrder && states.Count < 2)
      {
        PluginContext.Log.Info(string.Format("Edit session for order #{0} ({1}) completed without changes", states[0].Number, OrderId));
        return;
      }

      // The change count leaves out the initial snapshot: an initial state plus two updates gives
      // 3 states and logs 2 changes.
      PluginContext.Log.Info(string.Format("Edit session for order #{0} ({1}) completed with {2} changes, (rev from {3} to {4})   ", states[0].Number, OrderId, states.Count-1, states.First().Revision, states.Last().Revision));

      var finalState = TryGetFinalState();

      if (finalState != null)
      {
        states.Add(finalState);
      }

      try
      {
        sendChanges(new OrderEditSessionData(states, user, isNewOrder));
      }
      catch (Exception ex)
      {
        // A failing callback is logged and swallowed, so OnComplete does not throw from here.
        PluginContext.Log.Error(string.Format("Unable to send changes for order #{0} ({1})", states[0].Number, OrderId), ex);
      }
    }

    private IOrder TryGetFinalState()
    {
      // Delivery orders get no final state appended.
      if (IsDeliveryOrder)
      {
        return null;
      }

      var lastState = states.Last();
      var finalState = PluginContext.Operations.TryGetOrderById(OrderId);
      if (finalState == null)
      {
        PluginContext.Log.Info(string.Format("Unable to get final state: order #{0} ({1}) doesn't exist anymore", lastState.Number, OrderId));
        return null;
      }

      PluginContext.Log.Info(string.Format("Adding final state of the order #{0} ({1}) rev {2}...", finalState.Number, OrderId, finalState.Revision));
      return finalState;
    }
  }
}
