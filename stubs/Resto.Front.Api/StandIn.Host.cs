// Stand-in host: the host program's side — loading the restaurant, PluginContext, reads, messages, plugins menu, stop list.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Brd;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Editors.Stubs;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.StandIn
{
    /// <summary>
    /// The in-memory host: it is the operation service itself. One lock guards all state;
    /// notifications are raised outside it.
    /// </summary>
    public partial class StandInHost : IOperationService
    {
        private readonly object sync = new object();
        private readonly RestaurantData data;
        private readonly List<Order> orders = new List<Order>();
        private readonly List<Client> clients = new List<Client>();
        private readonly List<Street> streets = new List<Street>();
        private readonly Dictionary<string, Action<(IViewManager viewManager, object printer)>> menuButtons = new Dictionary<string, Action<(IViewManager viewManager, object printer)>>();
        private int lastNumber;

        private StandInHost(RestaurantData data, string logsFolder)
        {
            this.data = data;
            Log = new FileLog(logsFolder);
        }

        /// <summary>Loads the restaurant JSON and sets PluginContext to this host.</summary>
        public static StandInHost Start(string restaurantJsonPath, string logsFolder)
        {
            var data = JsonConvert.DeserializeObject<RestaurantData>(File.ReadAllText(restaurantJsonPath));
            data.Link();
            var host = new StandInHost(data, logsFolder);
            File.WriteAllText(Path.Combine(logsFolder, "cash-server.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " CashServer ver. " + data.HostVersion + " started" + Environment.NewLine);
            PluginContext.Operations = host;
            PluginContext.Log = host.Log;
            PluginContext.Notifications = host.Notifications;
            PluginContext.Integration = new Integration();
            return host;
        }

        public IOperationService Operations => this;
        public FileLog Log { get; }
        public Notifications Notifications { get; } = new Notifications();
        /// <summary>Error, warning and notification messages the plugin added, in order.</summary>
        public List<(string Kind, string Message, string Sender)> Messages { get; } = new List<(string Kind, string Message, string Sender)>();
        /// <summary>ShowOkPopup calls of plugins-menu buttons, in order.</summary>
        public List<(string Title, string Text)> Popups { get; } = new List<(string Title, string Text)>();
        public bool AllCafeSessionsOpen { get; set; } = true;
        /// <summary>When set, the next PayOrder throws it (once), to reach the plugin's error paths.</summary>
        public Exception NextPayOrderError { get; set; }

        public void PressPluginsMenuButton(string caption)
        {
            Action<(IViewManager viewManager, object printer)> callback;
            lock (sync)
            {
                callback = menuButtons[caption];
            }
            callback((new ConsoleViewManager(Popups), null));
        }

        public void SetRemainingAmount(Guid productId, decimal amount)
        {
            lock (sync)
            {
                data.RemainingAmounts[productId] = amount;
            }
            Notifications.StopList.Raise(new Dictionary<IProduct, decimal> { { GetProductById(productId), amount } });
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, object printer)> callback)
        {
            lock (sync)
            {
                menuButtons[caption] = callback;
            }
            return new Subscription(() => { lock (sync) menuButtons.Remove(caption); });
        }

        public void AddErrorMessage(string message, string sender)
        {
            AddMessage("error", message, sender);
        }

        public void AddWarningMessage(string message, string sender)
        {
            AddMessage("warning", message, sender);
        }

        public void AddNotificationMessage(string message, string sender)
        {
            AddMessage("notification", message, sender);
        }

        private void AddMessage(string kind, string message, string sender)
        {
            lock (Messages)
            {
                Messages.Add((kind, message, sender));
            }
            Console.WriteLine("[" + kind + "] " + sender + ": " + message);
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            var user = data.Users.FirstOrDefault(u => pin != null && u.Pin == pin);
            if (user == null)
            {
                throw new AuthenticationException("Wrong PIN");
            }
            return new Credentials { User = user };
        }

        public IUser GetUser(ICredentials credentials)
        {
            return ((Credentials)credentials).User;
        }

        /// <summary>
        /// Mode and context are ignored: the check passes only when every code is among the user's
        /// permissions, even where the mode would accept fewer.
        /// </summary>
        public bool CheckPermissions(IUser user, string[] permissionCodes, PermissionsCheckMode mode, object context)
        {
            return permissionCodes.All(((User)user).Permissions.Contains);
        }

        public bool IsAllCafeSessionsOpen()
        {
            return AllCafeSessionsOpen;
        }

        public void ExecuteContinuousOperation(Action<IOperationService> action)
        {
            action(this);
        }

        public ISellingRestrictionsResult CheckProductsSellingRestrictions(ICredentials credentials, IReadOnlyDictionary<IProduct, decimal> products)
        {
            var exceed = new Dictionary<IProduct, decimal>();
            lock (sync)
            {
                foreach (var p in products)
                {
                    if (data.RemainingAmounts.TryGetValue(p.Key.Id, out var left) && p.Value > left)
                    {
                        exceed[p.Key] = p.Value - left;
                    }
                }
            }
            return new SellingRestrictionsResult
            {
                CheckResult = exceed.Count > 0 ? ProductsSellingPossibility.CanNotBeSold : ProductsSellingPossibility.CanBeSold,
                ProductsExceedRemainingAmounts = exceed
            };
        }

        public Dictionary<IProduct, decimal> GetProductsRemainingAmounts()
        {
            lock (sync)
            {
                return data.RemainingAmounts.ToDictionary(kv => GetProductById(kv.Key), kv => kv.Value);
            }
        }

        public IStreet CreateStreet(string name, ICredentials credentials)
        {
            var street = new Street { Id = Guid.NewGuid(), Name = name };
            lock (sync)
            {
                streets.Add(street);
            }
            return street;
        }

        /// <summary>
        /// Search type, fields and context are ignored: only streets made by CreateStreet whose
        /// name equals the text exactly are found.
        /// </summary>
        public IReadOnlyList<IStreet> SearchStreets(string text, Data.Search.SearchType searchType, Data.Search.StreetFields fields, object context)
        {
            lock (sync)
            {
                return streets.Where(s => s.Name == text).ToList();
            }
        }

        public IClientStub TryGetClientByPhone(ICredentials credentials, string phone)
        {
            lock (sync)
            {
                return clients.FirstOrDefault(c => c.Phones.Any(p => p.PhoneValue == phone));
            }
        }

        public IList<IProduct> GetAllProducts()
        {
            return data.Products.ToList<IProduct>();
        }

        public IProduct GetProductById(Guid id)
        {
            return data.Products.FirstOrDefault(p => p.Id == id) ?? throw new EntityNotFoundException("Product " + id + " not found");
        }

        /// <summary>
        /// These four modifier queries ignore the template and always give an empty list, where the
        /// host API returns the modifiers set up for it.
        /// </summary>
        public IEnumerable<ISimpleModifier> GetCommonSimpleModifiers(ICompoundItemTemplate template)
        {
            return new ISimpleModifier[0];
        }

        public IEnumerable<IGroupModifier> GetCommonGroupModifiers(ICompoundItemTemplate template)
        {
            return new IGroupModifier[0];
        }

        public IEnumerable<IGroupModifier> GetSplittableGroupModifiers(ICompoundItemTemplate template)
        {
            return new IGroupModifier[0];
        }

        public IEnumerable<ISimpleModifier> GetSplittableSimpleModifiers(ICompoundItemTemplate template)
        {
            return new ISimpleModifier[0];
        }

        public IEnumerable<ICompoundItemTemplate> GetCompoundItemTemplates()
        {
            return data.CompoundItemTemplates;
        }

        public IEnumerable<IDiscountType> GetDiscountTypes()
        {
            return data.DiscountTypes;
        }

        public IRestaurant GetHostRestaurant()
        {
            return data.Restaurant;
        }

        public ITerminal GetHostTerminal()
        {
            return data.Terminal;
        }

        public IEnumerable<IPointOfSale> GetHostTerminalPointsOfSale()
        {
            return data.PointsOfSale;
        }

        public ITerminalSettings GetHostTerminalSettings()
        {
            return data.TerminalSettings;
        }

        public ITerminalsGroup GetHostTerminalsGroup()
        {
            return data.TerminalsGroup;
        }

        /// <summary>
        /// Only the host's own terminals group is returned; no other group is ever listed.
        /// </summary>
        public IEnumerable<ITerminalsGroup> GetTerminalsGroups()
        {
            return new[] { data.TerminalsGroup };
        }

        public IEnumerable<IOrderType> GetOrderTypes()
        {
            return data.OrderTypes;
        }

        public IList<IPaymentType> GetPaymentTypes()
        {
            return data.PaymentTypes.ToList<IPaymentType>();
        }

        public IReadOnlyList<IProductCategory> GetProductCategories()
        {
            return data.Categories;
        }

        public IReadOnlyList<IRestaurantSection> GetRestaurantSections()
        {
            return data.Sections;
        }

        public IEnumerable<ITable> GetTables()
        {
            return data.Sections.SelectMany(s => s.Tables).ToList();
        }

        public ITable GetTableById(Guid id)
        {
            return GetTables().FirstOrDefault(t => t.Id == id) ?? throw new EntityNotFoundException("Table " + id + " not found");
        }

        public IReadOnlyList<ITaxCategory> GetTaxCategories()
        {
            return data.TaxCategories;
        }

        public IUser GetUserById(Guid id)
        {
            return data.Users.FirstOrDefault(u => u.Id == id) ?? throw new EntityNotFoundException("User " + id + " not found");
        }

        public IEnumerable<IUser> GetUsers()
        {
            return data.Users;
        }
    }

    public class SplitCheckResult : ISplitCheckResult
    {
        public CheckSplitRequiredResult CheckSplitRequiredResult { get; set; }
    }

    public class SellingRestrictionsResult : ISellingRestrictionsResult
    {
        public ProductsSellingPossibility CheckResult { get; set; }
        public Dictionary<IProduct, decimal> ProductsExceedRemainingAmounts { get; set; }
    }
}
