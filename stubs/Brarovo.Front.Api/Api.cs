// Stand-in for the POS front's plug-in API (Brarovo.Front.Api): the types and members the plug-in calls, written from its callers.
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Brarovo.Front.Api.Data.Cheques;
using Brarovo.Front.Api.Data.Common;
using Brarovo.Front.Api.Data.Orders;
using Brarovo.Front.Api.Data.Organization;
using Brarovo.Front.Api.Data.Screens;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    public interface IFrontPlugin : IDisposable { }

    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static INotificationService Notifications { get; set; }
        public static ILog Log { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void WarnFormat(string format, params object[] args);
        void Error(string message, Exception exception = null);
        void ErrorFormat(string format, params object[] args);
    }

    public interface IIntegrationService
    {
        string GetConfigsDirectoryPath();
        string GetDataStorageDirectoryPath();
        string GetApplicationVersion();
    }

    public interface IOperationService
    {
        ITerminal GetHostTerminal();
        ITerminalsGroup GetHostTerminalsGroup();
        IRestaurant GetHostRestaurant();
        IEnumerable<IPointOfSale> GetHostTerminalPointsOfSale();
        IOrder GetOrderById(Guid orderId);
        IOrder TryGetOrderById(Guid orderId);
        IEnumerable<IOrder> GetOrders(bool includeDeleted, bool includeClosed);
        IUser GetUserById(Guid userId);
        IDisposable RegisterCashRegisterFactory(ICashRegisterFactory factory);
        IDisposable RegisterCustomRoundingHandler(Func<IOrder, decimal> handler);
        IDisposable RegisterExternalOperation<TRequest, TResponse>(string serviceName, string operationName,
            Func<(TRequest request, ITerminal caller), TResponse> handler, SerializationBinder binder, TimeSpan? timeout);
        TResponse CallExternalOperation<TRequest, TResponse>(int moduleId, string serviceName, string operationName,
            TRequest request, ITerminal terminal, SerializationBinder binder = null, TimeSpan? timeout = null);
        IDisposable AddStatusBarInfo(string text, bool isError, int priority, double width);
        ICredentials AuthenticateByPin(string pin);
        void Print(IEnumerable<System.Xml.Linq.XElement> document);
    }

    public interface INotificationService
    {
        IObservable<IUser> CurrentUserChanged { get; }
        IObservable<IEnumerable<IUser>> UserSessionChanged { get; }
        IObservable<IScreen> ScreenChanged { get; }
        IObservable<EntityChangedEventArgs<IOrder>> OrderChanged { get; }
        IObservable<(IOrder order, IUser user)> BeforeDeleteOrder { get; }
        IObservable<(IOrder order, IUser user, IOperationService operations, IViewManager viewManager)> BeforeOrderBill { get; }
        IHook<Guid, BillCheque> BillChequePrinting { get; }
    }

    /// <summary>A notification whose subscribers answer: each handler's result is used by the front.</summary>
    public interface IHook<TArg, TResult>
    {
        IDisposable Subscribe(Func<TArg, TResult> handler);
    }
}

namespace Brarovo.Front.Api.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId) { ModuleId = moduleId; }
        public int ModuleId { get; }
    }
}

namespace Brarovo.Front.Api.Exceptions
{
    [Serializable]
    public class FrontException : Exception
    {
        public FrontException(string message) : base(message) { }
        protected FrontException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class LicenseRestrictionException : FrontException
    {
        public LicenseRestrictionException(string message) : base(message) { }
        protected LicenseRestrictionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class PaymentSystemRegistrationException : FrontException
    {
        public PaymentSystemRegistrationException(string message) : base(message) { }
        protected PaymentSystemRegistrationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class AuthenticationException : FrontException
    {
        public AuthenticationException(string message) : base(message) { }
        protected AuthenticationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    public enum ExternalOperationCallingExceptionReason { NotRegistered, Failed }

    [Serializable]
    public class ExternalOperationCallingException : FrontException
    {
        public ExternalOperationCallingException(ExternalOperationCallingExceptionReason reason, string message) : base(message) { Reason = reason; }
        protected ExternalOperationCallingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Reason = (ExternalOperationCallingExceptionReason)info.GetInt32(nameof(Reason));
        }
        public ExternalOperationCallingExceptionReason Reason { get; }
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(nameof(Reason), (int)Reason);
        }
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager { }
}

namespace Brarovo.Front.Api.Data.Common
{
    public interface IEntity { Guid Id { get; } }

    public enum EntityEventType { Created, Updated, Removed }

    [Serializable]
    public sealed class EntityChangedEventArgs<T>
    {
        public EntityChangedEventArgs(T entity, EntityEventType eventType) { Entity = entity; EventType = eventType; }
        public T Entity { get; }
        public EntityEventType EventType { get; }
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser : IEntity
    {
        string Name { get; }
        string InsuranceNumber { get; }
        bool IsSessionOpen { get; }
    }

    public interface ICredentials { }
}

namespace Brarovo.Front.Api.Data.Organization
{
    public interface ITerminal : IEntity { string Name { get; } }
    public interface ITerminalsGroup : IEntity
    {
        ITerminal MainTerminal { get; }
        IReadOnlyList<ITerminal> Terminals { get; }
    }
    public interface IRestaurant : IEntity
    {
        string Name { get; }
        string TaxId { get; }
        string Address { get; }
    }
    public interface ICashRegisterInfo { int Number { get; } }
    public interface IPointOfSale : IEntity { ICashRegisterInfo CashRegister { get; } }
}

namespace Brarovo.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection : IEntity { string Name { get; } }
    public interface ITable : IEntity
    {
        int Number { get; }
        IRestaurantSection RestaurantSection { get; }
    }
}

namespace Brarovo.Front.Api.Data.Assortment
{
    public interface IProduct : IEntity
    {
        string Number { get; }
        string Name { get; }
        /// <summary>Fiscal tax id (A–D) of the product's tax category.</summary>
        string TaxId { get; }
    }
}

namespace Brarovo.Front.Api.Data.Payments
{
    public enum PaymentTypeKind { Cash, Card, Other }

    public interface IPaymentType : IEntity
    {
        string Name { get; }
        PaymentTypeKind Kind { get; }
        /// <summary>Fiscal register payment type id that the device settings map this type to.</summary>
        int FiscalId { get; }
    }

    public interface IPaymentItem : IEntity
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
        bool IsPrepay { get; }
    }
}

namespace Brarovo.Front.Api.Data.Orders
{
    using Brarovo.Front.Api.Data.Assortment;
    using Brarovo.Front.Api.Data.Organization.Sections;
    using Brarovo.Front.Api.Data.Payments;

    public enum OrderStatus { New, Bill, Closed, Deleted }

    public interface IOrder : IEntity
    {
        int Number { get; }
        int Revision { get; }
        OrderStatus Status { get; }
        Guid LastChangedTerminalId { get; }
        IUser Waiter { get; }
        IReadOnlyList<ITable> Tables { get; }
        IReadOnlyList<IOrderItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        decimal ResultSum { get; }
    }

    public interface IDeliveryOrder : IOrder { }

    public interface IOrderItem : IEntity
    {
        bool Deleted { get; }
        decimal Amount { get; }
        decimal Price { get; }
    }

    public interface IOrderModifierItem : IEntity
    {
        bool Deleted { get; }
        IProduct Product { get; }
    }

    public interface IOrderProductItem : IOrderItem
    {
        IProduct Product { get; }
        IReadOnlyList<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        IReadOnlyList<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderCompoundItem : IOrderItem
    {
        IReadOnlyList<IOrderModifierItem> CommonModifiers { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
    }

    public interface IOrderServiceItem : IOrderItem { IProduct Service { get; } }
}

namespace Brarovo.Front.Api.Data.Screens
{
    public interface IScreen { }
    public interface IOrderEditScreen : IScreen { IOrder Order { get; } }
    public interface IDeliveryOrderEditScreen : IScreen { IOrder Order { get; } }
}

namespace Brarovo.Front.Api.Data.Cheques
{
    [Serializable]
    public class BillCheque
    {
        public System.Xml.Linq.XElement BeforeHeader { get; set; }
    }

    [Serializable]
    public class ChequeSale
    {
        public string ProductCode;
        public string Name;
        public decimal Amount;
        public decimal Price;
        public string TaxId;
        public decimal DiscountSum;
        public decimal ReceiptDiscountSum;
    }

    [Serializable]
    public class ChequePayment
    {
        public int FiscalPaymentTypeId;
        public string Name;
        public decimal Sum;
        public bool IsCash;
        /// <summary>Set on a final receipt for the part paid by that earlier prepayment.</summary>
        public Guid? PrepaymentId;
    }

    /// <summary>What the front hands a cash register to print a receipt.</summary>
    [Serializable]
    public class ChequeTask
    {
        public Guid OrderId;
        public bool IsRefund;
        /// <summary>Set when the receipt is a prepayment on the order rather than its final receipt.</summary>
        public Guid? PrepaymentId;
        public IUser Cashier;
        public List<ChequeSale> Sales = new List<ChequeSale>();
        public List<ChequePayment> Payments = new List<ChequePayment>();
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    [Serializable]
    public class CashRegisterResult
    {
        public int DocumentNumber;
    }
}

namespace Brarovo.Front.Api.Data.Device.Settings
{
    [Serializable]
    public abstract class DeviceSetting
    {
        public string Name { get; set; }
        public string Label { get; set; }
    }

    [Serializable]
    public class DeviceStringSetting : DeviceSetting { public string Value { get; set; } }

    public enum DeviceNumberSettingKind { Any, PositiveOrZero }

    [Serializable]
    public class DeviceNumberSetting : DeviceSetting
    {
        public decimal? Value { get; set; }
        public DeviceNumberSettingKind SettingKind { get; set; }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
    }

    [Serializable]
    public class DeviceCustomEnumSettingValue
    {
        public DeviceCustomEnumSettingValue(string name, string label) { Name = name; Label = label; }
        public string Name { get; }
        public string Label { get; }
        /// <summary>The selected value of the list.</summary>
        public bool IsDefault { get; set; }
    }

    [Serializable]
    public class DeviceCustomEnumSetting : DeviceSetting
    {
        public bool IsList { get; set; }
        public List<DeviceCustomEnumSettingValue> Values { get; set; }
    }

    [Serializable]
    public class FiscalRegisterTaxItem
    {
        public string TaxId { get; set; }
        public decimal TaxPercent { get; set; }
    }

    [Serializable]
    public class FiscalRegisterPaymentType
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }

    [Serializable]
    public class DeviceSettings
    {
        public string Code { get; set; }
        public List<DeviceSetting> Settings { get; set; }
    }

    [Serializable]
    public class CashRegisterSettings : DeviceSettings
    {
        public List<FiscalRegisterPaymentType> FiscalRegisterPaymentTypes { get; set; }
        public List<FiscalRegisterTaxItem> FiscalRegisterTaxItems { get; set; }
    }
}

namespace Brarovo.Front.Api.Devices
{
    using Brarovo.Front.Api.Data.Device.Results;
    using Brarovo.Front.Api.Data.Device.Settings;

    public interface IDevice
    {
        void Setup(DeviceSettings settings);
        void Start();
        void Stop();
    }

    public interface ICashRegister : IDevice
    {
        CashRegisterResult DoCheque(ChequeTask chequeTask, IViewManager viewManager);
        void PayIn(decimal sum, IUser cashier);
        void PayOut(decimal sum, IUser cashier);
        void DoXReport(IUser cashier);
        void DoZReport(IUser cashier);
    }

    public interface ICashRegisterFactory
    {
        string CodeName { get; }
        DeviceSettings DefaultDeviceSettings { get; }
        ICashRegister Create(Guid deviceId, CashRegisterSettings settings);
    }
}
