// Stand-in for the POS front's own data (orders, users, terminals): plain serializable classes shared by the terminals.
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.Data.Assortment;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Organization.Sections;
using Brarovo.Front.Api.Data.Payments;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;

namespace Brarovo.Front.Api.Host
{
    [Serializable]
    public abstract class Entity
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public override bool Equals(object obj) => obj is Entity entity && entity.GetType() == GetType() && entity.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();
    }

    [Serializable]
    public sealed class User : Entity, IUser
    {
        public string Name { get; set; }
        public string InsuranceNumber { get; set; }
        public bool IsSessionOpen { get; set; }
    }

    [Serializable]
    public sealed class Terminal : Entity, ITerminal
    {
        public string Name { get; set; }
    }

    [Serializable]
    public sealed class TerminalsGroup : Entity, ITerminalsGroup
    {
        public List<Terminal> Terminals { get; set; }
        public ITerminal MainTerminal => Terminals[0];
        IReadOnlyList<ITerminal> ITerminalsGroup.Terminals => Terminals;
    }

    [Serializable]
    public sealed class RestaurantInfo : Entity, IRestaurant
    {
        public string Name { get; set; }
        public string TaxId { get; set; }
        public string Address { get; set; }
    }

    [Serializable]
    public sealed class PointOfSale : Entity, IPointOfSale, ICashRegisterInfo
    {
        public int Number { get; set; }
        public ICashRegisterInfo CashRegister => this;
    }

    [Serializable]
    public sealed class Section : Entity, IRestaurantSection
    {
        public string Name { get; set; }
    }

    [Serializable]
    public sealed class Table : Entity, ITable
    {
        public int Number { get; set; }
        public Section Section { get; set; }
        public IRestaurantSection RestaurantSection => Section;
    }

    [Serializable]
    public sealed class Product : Entity, IProduct
    {
        public string Number { get; set; }
        public string Name { get; set; }
        public string TaxId { get; set; }
    }

    [Serializable]
    public sealed class OrderItem : Entity, IOrderProductItem
    {
        public Product Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public bool Deleted { get; set; }
        IProduct IOrderProductItem.Product => Product;
        public IReadOnlyList<IOrderModifierItem> AssignedModifiers => new IOrderModifierItem[0];
    }

    [Serializable]
    public sealed class PaymentType : Entity, IPaymentType
    {
        public string Name { get; set; }
        public PaymentTypeKind Kind { get; set; }
        public int FiscalId { get; set; }
    }

    [Serializable]
    public sealed class PaymentItem : Entity, IPaymentItem
    {
        public PaymentType Type { get; set; }
        public decimal Sum { get; set; }
        public bool IsPrepay { get; set; }
        IPaymentType IPaymentItem.Type => Type;
    }

    [Serializable]
    public class Order : Entity, IOrder
    {
        public int Number { get; set; }
        public int Revision { get; set; }
        public OrderStatus Status { get; set; }
        public Guid LastChangedTerminalId { get; set; }
        public User Waiter { get; set; }
        public List<Table> Tables { get; set; } = new List<Table>();
        public List<OrderItem> Items { get; set; } = new List<OrderItem>();
        public List<PaymentItem> Payments { get; set; } = new List<PaymentItem>();
        public decimal ResultSum => Items.Where(item => !item.Deleted).Sum(item => item.Amount * item.Price);
        IUser IOrder.Waiter => Waiter;
        IReadOnlyList<ITable> IOrder.Tables => Tables;
        IReadOnlyList<IOrderItem> IOrder.Items => Items;
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        public override string ToString() => "#" + Number;
    }

    [Serializable]
    public sealed class DeliveryOrder : Order, IDeliveryOrder
    {
    }

    public sealed class OrderEditScreen : IOrderEditScreen
    {
        public IOrder Order { get; set; }
        public override string ToString() => "order " + Order;
    }

    public sealed class DeliveryOrderEditScreen : IDeliveryOrderEditScreen
    {
        public IOrder Order { get; set; }
        public override string ToString() => "delivery " + Order;
    }

    public sealed class MainScreen : IScreen
    {
        public override string ToString() => "main screen";
    }
}
