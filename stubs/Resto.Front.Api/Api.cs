// Stand-in for the host's root API namespace (plugin context, operation service and services), written from the plugin's calls.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Search;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    public static class PluginContext
    {
        public static IOperationService Operations { get; set; }
        public static ILogService Log { get; set; }
        public static INotificationService Notifications { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILogService
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface INotification<TArg, TResult>
    {
        IDisposable Subscribe(Func<TArg, TResult> handler);
    }

    public interface IEventNotification<TArg>
    {
        IDisposable Subscribe(Action<TArg> handler);
    }

    public interface INotificationService
    {
        INotification<Guid, BillCheque> BillChequePrinting { get; }
        INotification<Guid, CashCheque> CashChequePrinting { get; }
        IEventNotification<IReadOnlyDictionary<IProduct, decimal>> StopListChanged { get; }
        IEventNotification<IOrder> OrderChanged { get; }
    }

    public interface IIntegrationService
    {
        IEnumerable<string> GetSupportedApiVersions(bool includeObsolete);
        string GetApplicationVersion();
    }

    public interface ISplitCheckResult
    {
        CheckSplitRequiredResult CheckSplitRequiredResult { get; }
    }

    public interface ISellingRestrictionsResult
    {
        ProductsSellingPossibility CheckResult { get; }
        Dictionary<IProduct, decimal> ProductsExceedRemainingAmounts { get; }
    }

    public interface IOperationService
    {
        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, object printer)> callback);
        void AddErrorMessage(string message, string sender);
        void AddWarningMessage(string message, string sender);
        void AddNotificationMessage(string message, string sender);
        IPaymentItem AddExternalPaymentItem(decimal sum, bool isProcessed, object additionalData, object details, IPaymentType paymentType, IOrder order, ICredentials credentials);
        IOrderProductItem AddOrderProductItem(decimal amount, IProduct product, IOrder order, IOrderGuest guest, IProductSize size, ICredentials credentials);
        IPaymentItem AddPreliminaryPaymentItem(decimal sum, object additionalData, IPaymentType paymentType, IDeliveryOrder order, ICredentials credentials);
        ICredentials AuthenticateByPin(string pin);
        string BillOrder(ICredentials credentials, IOrder order, int timeoutSeconds);
        void CancelBill(ICredentials credentials, IOrder order);
        bool CheckPermissions(IUser user, string[] permissionCodes, PermissionsCheckMode mode, object context);
        ISellingRestrictionsResult CheckProductsSellingRestrictions(ICredentials credentials, IReadOnlyDictionary<IProduct, decimal> products);
        IEditSession CreateEditSession();
        IStreet CreateStreet(string name, ICredentials credentials);
        void ExecuteContinuousOperation(Action<IOperationService> action);
        IList<IProduct> GetAllProducts();
        IEnumerable<ISimpleModifier> GetCommonSimpleModifiers(ICompoundItemTemplate template);
        IEnumerable<IGroupModifier> GetCommonGroupModifiers(ICompoundItemTemplate template);
        IEnumerable<IGroupModifier> GetSplittableGroupModifiers(ICompoundItemTemplate template);
        IEnumerable<ISimpleModifier> GetSplittableSimpleModifiers(ICompoundItemTemplate template);
        IEnumerable<ICompoundItemTemplate> GetCompoundItemTemplates();
        IDeliveryOrder GetDeliveryOrderById(Guid id);
        IEnumerable<IDiscountType> GetDiscountTypes();
        IRestaurant GetHostRestaurant();
        ITerminal GetHostTerminal();
        IEnumerable<IPointOfSale> GetHostTerminalPointsOfSale();
        ITerminalSettings GetHostTerminalSettings();
        ITerminalsGroup GetHostTerminalsGroup();
        IOrder GetOrderById(Guid id);
        IEnumerable<IOrderType> GetOrderTypes();
        IReadOnlyList<IOrder> GetOrders(bool includeDeletedOrders = false, bool includeClosedOrders = false);
        IList<IPaymentType> GetPaymentTypes();
        IProduct GetProductById(Guid id);
        IReadOnlyList<IProductCategory> GetProductCategories();
        Dictionary<IProduct, decimal> GetProductsRemainingAmounts();
        IReadOnlyList<IRestaurantSection> GetRestaurantSections();
        ITable GetTableById(Guid id);
        IEnumerable<ITable> GetTables();
        IReadOnlyList<ITaxCategory> GetTaxCategories();
        IEnumerable<ITerminalsGroup> GetTerminalsGroups();
        IUser GetUser(ICredentials credentials);
        IUser GetUserById(Guid id);
        IEnumerable<IUser> GetUsers();
        bool IsAllCafeSessionsOpen();
        ISplitCheckResult NeedToSplitOrderBeforePayment(IOrder order);
        void PayOrder(ICredentials credentials, IOrder order);
        void PrintBillCheque(ICredentials credentials, IOrder order, PrinterSelectionMode mode);
        void PrintOrderItems(ICredentials credentials, IOrder order, IEnumerable<IOrderCookingItem> items);
        void ProcessPrepay(ICredentials credentials, IDeliveryOrder order, IPaymentItem paymentItem);
        IReadOnlyList<IStreet> SearchStreets(string text, SearchType searchType, StreetFields fields, object context);
        IReadOnlyList<IOrder> SplitOrderBetweenCashRegisters(ICredentials credentials, IOrder order);
        ISubmittedEntities SubmitChanges(ICredentials credentials, IEditSession session);
        IClientStub TryGetClientByPhone(ICredentials credentials, string phone);
        IOrder TryGetOrderById(Guid id);
    }
}

namespace Resto.Front.Api
{
    using System.Linq;
    using Resto.Front.Api.StandIn;

    public static class OperationArgumentExtensions
    {
        public static IEnumerable<IGroupModifier> GetGroupModifiers(this IProduct product, object priceCategory = null)
        {
            return ((Product)product).GroupModifiers;
        }

        public static IEnumerable<ISimpleModifier> GetSimpleModifiers(this IProduct product, object priceCategory = null)
        {
            return ((Product)product).SimpleModifiers;
        }

        public static IProductGroup TryGetParent(this IProduct product)
        {
            return ((Product)product).Group;
        }

        public static IProductGroup TryGetParent(this IProductGroup group)
        {
            return ((ProductGroup)group).Parent;
        }

        /// <summary>
        /// This stub ignores the product and returns every restaurant section; the host's version
        /// returns only the sections whose menu includes the product.
        /// </summary>
        public static IEnumerable<IRestaurantSection> GetIncludedInMenuSections(this IProduct product)
        {
            return PluginContext.Operations.GetRestaurantSections();
        }

        public static IEnumerable<IUserRole> GetUserRoles(this IUser user)
        {
            return ((User)user).Roles.Select(r => new UserRole { Name = r }).ToList();
        }

        public static string TryGetOrderExternalDataByKey(this IOrder order, string key)
        {
            return ((Order)order).ExternalData.TryGetValue(key, out var value) ? value : null;
        }
    }
}
