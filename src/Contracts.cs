/*
 * Holds the string keys and serializable payload types that name and carry messages for the
 * BoiteNoire service. The keys are a service name, operation names, and alert and order message
 * names. Each nameof-based constant is equal to its own identifier. The nested payload classes
 * only hold data: their constructors check required references once and then store the arguments
 * as given.
 */
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.BoiteNoire
{
    public static class Contracts
    {
        public const string ServiceName = "BoiteNoire";
        public const string GetTerminalInfoOperation = "GetTerminalInfo";
        public const string ClockOnOffOperation = "ClockOnOff";

        #region Alerts

        /// <summary>
        /// Each nameof constant's value is its identifier's text, so renaming the constant also
        /// changes the string it holds.
        /// </summary>
        public const string TerminalIsInErrorState = nameof(TerminalIsInErrorState);

        #endregion

        #region Orders

        public const string OnOrderChanged = nameof(OnOrderChanged);
        public const string SendOrderEditSession = nameof(SendOrderEditSession);

        #endregion

        public const string DemandToBlock = nameof(DemandToBlock);

        public const string RequestForPrepayment = nameof(RequestForPrepayment);         
        public const string GetBillChequeData = nameof(GetBillChequeData);

        #region Alerts

        /// <summary>
        /// Оповещение об открытии или закрытии смены пользователя
        /// </summary>
        [Serializable]
        public class ClockOnOffData
        {
            public Guid UserId;
            public bool IsSessionOpen;

            public ClockOnOffData(Guid userId, bool isSessionOpen)
            {
                UserId = userId;
                IsSessionOpen = isSessionOpen;
            }
        }

        #endregion

        #region Orders

        /// <summary>
        /// Информация об изменениях в заказе
        /// </summary>
        [Serializable]
        public class OrderEditSessionData
        {
            /// <summary>
            /// May be null, unlike States, which the constructor rejects when null; the list
            /// reference is stored as given.
            /// </summary>
            public readonly IUser/*?*/ User;
            public readonly IReadOnlyList<IOrder> States;
            public readonly bool IsNewOrder;
            
            public OrderEditSessionData(IReadOnlyList<IOrder> states, IUser  /*?*/user, bool isNewOrder)
            {
                if (states == null)
                    throw new ArgumentNullException(nameof(states));
                States = states;
                User = user;
                IsNewOrder = isNewOrder;
            }
        }

        /// <summary>
        /// Данные заказа и пользователя, если заказ изменён
        /// </summary>
        [Serializable]
        public class OrderChangedData
        {
            /// <summary>
            /// Order and User are assignable fields, so the constructor's null checks hold only for
            /// the values passed in; IsDeleting is fixed at construction and is false unless
            /// stated.
            /// </summary>
            public IUser User;
            public IOrder Order;
            public readonly bool IsDeleting;

            public OrderChangedData(IOrder order, IUser user, bool isDeleting = false)
            {
                if (order == null)
                    throw new ArgumentNullException(nameof(order));
                if (user == null)
                    throw new ArgumentNullException(nameof(user));

                Order = order;
                User = user;
                IsDeleting = isDeleting;
            }
        }

        #endregion

    }
}
