/*
 * Bootstraps the plugin inside the Resto front host. Init loads the properties, reports any
 * missing settings, builds version info, picks a database connection holder and migrates the
 * schema. It then constructs the business services and publishes them through
 * CommonServiceRegistry. Order matters because later constructors read earlier registry entries:
 * MenuInfoLogic reads CommonServiceRegistry.PropertyHolder, and OrderCreationService takes
 * ProductCheckerService and PayOrderLogic. After that it wires up a socket pipe to the remote
 * side, stop-list and order observers and a cheque extender, and Dispose releases them with the
 * property and connection holders.
 */
using System;
using System.Collections.Generic;
using EvolveDb;
using EvolveDb.Dialect;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.UI;
using Resto.Front.Api.qualaTec.logic;
using Resto.Front.Api.qualaTec.mono;
using Resto.Front.Api.qualaTec.mono.common;
using Resto.Front.Api.qualaTec.mono.net.https;
using Resto.Front.Api.qualaTec.mono.processors.logic.fiscal;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;
using Resto.Front.Api.qualaTec.mono.processors.logic.pay;
using Resto.Front.Api.qualaTec.mono.utils;
using Resto.Front.Api.qualaTec.updater;
using System.IO;
using Resto.Front.Api.qualaTec.db;

namespace Resto.Front.Api.qualaTec
{
    /// <summary>
    /// Owns the objects that live as long as the plugin. Init is expected to run before anything
    /// reads the registry. Dispose copes with fields Init never reached, because it null-checks the
    /// pipe, property holder and connection holder, and the subscription list is never null.
    /// </summary>
    public class AppManager : IDisposable
    {
        /// <summary>
        /// Chosen in Init by isOnlyOpenDB. Its getDbPath is used for migration, BillContext and
        /// OrderObserver, and the holder itself goes to DbManager, so all of them point at the same
        /// database file.
        /// </summary>
        private DbConnectionHolderI dBConnectionHolder = null;
        /// <summary>
        /// Collects the disposables created in Init (cheque extender, stop-list notifier, order
        /// observers) so that Dispose can release them together.
        /// </summary>
        private List<IDisposable> subscriptions = new List<IDisposable>();

        private PropertyHolder propertyHolder;
        private MonoConnector monoConnector;
        private SocketRequestsHandler socketRequestHandler;
        /// <summary>
        /// Assigned only in the main-station branch of Init and passed on to OrderObserver. Dispose
        /// null-checks it.
        /// </summary>
        private WebSocketPipe webSocketPipe;
        private UpdateManager updateManager;

        /// <summary>
        /// Fills CommonServiceRegistry step by step. It returns early with only the property holder
        /// registered when no properties were found. Any exception inside the main try is logged,
        /// triggers an emergency log upload and is rethrown to the host.
        /// </summary>
        public void Init()
        {
            propertyHolder = new PropertyHolder();
            // Registered before anything else because some services, such as MenuInfoLogic and
            // OperationServiceExtensions.GetCredentials, read the holder from the registry instead
            // of taking it as an argument.
            CommonServiceRegistry.PropertyHolder = propertyHolder;

            // Runs before the found check, so the operator gets one host error message per empty
            // key even when initialization goes on.
            showEmptyPropertiesInfo();

            // When this check fails, every other field stays null and Dispose then releases only
            // the property holder.
            if (!propertyHolder.isFoundProperties())
            {
                DalrarelLogger.Warn("AppManager break work. File properties.txt not found or is empty");
                PluginContext.Operations.AddErrorMessage("Не найден конфигурационный файл для инициализации плагина. Обратитесь к документации.", PaymentTypeProvider.getSenderName4Notification());
                return;
            }

            DalrarelLogger.Info("PluginContext.Integration.GetSupportedApiVersions =====>>>>>");
            // The versions listed by GetSupportedApiVersions(true) are only logged, as
            // diagnostics.
            foreach (string avaliableVersion in PluginContext.Integration.GetSupportedApiVersions(true))
            {
                DalrarelLogger.Info("avaliableVersion: " + avaliableVersion);
            }

            DalrarelLogger.Info("PluginContext.Integration.GetApplicationVersion =====>>>>>" + PluginContext.Integration.GetApplicationVersion());

            // Built before the try block because the LogsRestoLogic below needs it, and the catch
            // block relies on that logic to upload logs.
            monoConnector = new MonoConnector(propertyHolder);
            string restLogsDirectoryPath = new LogsFileProvider(propertyHolder).getPathToLogs();
            AdditionalDataSupplier additionalDataSupplier = new AdditionalDataSupplier();
            // Must be registered before the try: the catch calls
            // CommonServiceRegistry.LogsRestoLogic.PerformGetLogs, so moving this line inside the
            // try would let a failure there hit a missing registry entry.
            CommonServiceRegistry.LogsRestoLogic = new LogsRestoLogic(monoConnector, new LogDataProvider(restLogsDirectoryPath, additionalDataSupplier));

            try
            {
                // получение информации о версии плагина и базовых классов
                VersionInfo versionInfo = new VersionInfoDataBuilder(propertyHolder, restLogsDirectoryPath).Build();
                // The same VersionInfo instance is shared by the update manager, the registry and,
                // through SystemPropertiesProvider, the socket cookie builder.
                updateManager = new UpdateManager(new HttpWebClient(), propertyHolder) { VersionInfo = versionInfo };
                CommonServiceRegistry.VersionInfo = versionInfo;


                // определяем, как мы будем создавать базу - но не начинаем это делать 
                if (propertyHolder.isOnlyOpenDB())
                {
                    dBConnectionHolder = new DBConnectionHolder1(restLogsDirectoryPath);
                }
                else
                {
                    dBConnectionHolder = new DBConnectionHolder2(restLogsDirectoryPath);
                }

                // Migrates through a separate SQLite connection to the holder's path before
                // DbManager is built, so the schema is already current when tryTestWrite and
                // BillContext first write to it.
                MigrateDatabase(dBConnectionHolder.getDbPath());

                // сейчас создаем окончательно базу и драйвер к ней
                DbManager dbManager = new DbManager(dBConnectionHolder);
                // добавляем менеджера снапшота чека
                additionalDataSupplier.setDbManager(dbManager);

                // проба пера: сохраняем запись в базу о том, что пытались запуститься
                dbManager.tryTestWrite();

                // здесь заигрывает ленивая инициализация
                using (BillContext myContext = new BillContext(dBConnectionHolder.getDbPath()))
                {
                    // это - "первый контакт"
                    myContext.TestSave();
                }

                DalrarelLogger.Info("Plugin versionInfo is " + versionInfo.GetPluginVersion() + " develop version is " + versionInfo.GetDevelopVersion());

                // предоставляем доступ к данным о плагине
                CommonServiceRegistry.SystemPropertiesProvider = new SystemPropertiesProvider(versionInfo);

                // помощник на вынос - собирается автоматом
                DeliveryHelper deliveryHelper = new DeliveryHelper(propertyHolder);

                // Authenticates with the PLUGIN_USER pin. The credentials go into the registry and
                // directly into ProductCheckerService and OrderCreationService. If authentication
                // throws, the exception ends up in the outer catch.
                var creds = PluginContext.Operations.AuthenticateByPin(propertyHolder.getPinOfPaymentUser());
                CommonServiceRegistry.Credentials = creds;

                DiagnosticPluginHelper.GetInstance().setPinOfPaymentUser(propertyHolder.getPinOfPaymentUser());
                // The version string is the API version and the plugin version joined by a dot,
                // e.g. API "7" and plugin "12" give "7.12".
                DiagnosticPluginHelper.GetInstance().SetPluginVersion(versionInfo.GetApiVersion() + "." + versionInfo.GetPluginVersion());

                CommonServiceRegistry.MenuInfoLogic = new MenuInfoLogic(CommonServiceRegistry.PropertyHolder);

                // A single BonusService instance is shared by OrderInfoLogic and
                // PayDeliveryOrderLogic.
                BonusService bonusService = new BonusService(propertyHolder);

                CommonServiceRegistry.OrderInfoLogic = new OrderInfoLogic(bonusService);

                CommonServiceRegistry.PayOrderLogic = new PayOrderLogic(propertyHolder.getPinOfPaymentUser(), dbManager, propertyHolder);
                CommonServiceRegistry.PayDeliveryOrderLogic = new PayDeliveryOrderLogic(propertyHolder.getPinOfPaymentUser(), dbManager, deliveryHelper, propertyHolder, bonusService);

                // Reads the two pay logics from the registry, so the two assignments above must
                // stay before this line or the provider would receive null.
                CommonServiceRegistry.PayOrderLogicProvider = new PayOrderLogicProvider(CommonServiceRegistry.PayOrderLogic, CommonServiceRegistry.PayDeliveryOrderLogic, dbManager);
                CommonServiceRegistry.CategoriesInfoLogic = new CategoriesInfoLogic(TaxCategoryProvider.GetInstance());
                CommonServiceRegistry.UsersInfoLogic = new UsersInfoLogic(propertyHolder);

                // Order creation services
                CommonServiceRegistry.ProductCheckerService = new ProductCheckerService(PluginContext.Operations, creds);
                // Depends on the registry entries created just above (ProductCheckerService,
                // PayOrderLogic) plus the same credentials and dbManager.
                CommonServiceRegistry.OrderCreationService = new OrderCreationService(PluginContext.Operations, creds, CommonServiceRegistry.ProductCheckerService, CommonServiceRegistry.PayOrderLogic, dbManager);

                // Must follow OrderInfoLogic, which it reads from the registry, and precede
                // OrderCachingTimer and OrderObserver, which receive it.
                CommonServiceRegistry.OrderCachingService = new OrderCachingService(CommonServiceRegistry.OrderInfoLogic, propertyHolder);

                // Send stopListChanged webhook event to sync stopLists next time if some changes happened during initialization plugin
                try
                {
                    monoConnector.SendChangeEvent(new StopListChangeEventResponse());
                }
                catch (Exception exc)
                {
                    DalrarelLogger.Error("Try to send stopList change event after start plugin got exception", exc);
                }

                // Runs inside the try, so an exception from any host query in the dump also ends
                // in the outer catch and aborts Init.
                LogRestoInfo();
                if (IsGeneralMashine())
                {
                    monoConnector = new MonoConnector(propertyHolder);
                    
                    // возможно, нам нужно принимать запросы из mono
                    socketRequestHandler = new SocketRequestsHandler(monoConnector);
                    // The endpoint is SOCKET_URL with "/restaurantEntryPoint" appended. Restaurant
                    // id, secret key and client version identify this station, and cookies come
                    // from the SystemPropertiesProvider registered above.
                    webSocketPipe = new WebSocketPipe(propertyHolder.getSocketUrl() + "/restaurantEntryPoint", socketRequestHandler, propertyHolder.getRestoId(), propertyHolder.getSecretKey(), propertyHolder.getClientVersion(), new DynamicalyCookiesBuilder(CommonServiceRegistry.SystemPropertiesProvider));
                    // The property disables the messages, so its value is negated:
                    // DisableSocketInfoMessage true turns socket message logging off.
                    webSocketPipe.setEnableLogMessages(!propertyHolder.isDisableSocketInfoMessage());
                    DalrarelLogger.Info("AppManager build and ready to work!");
                }
                else
                {
                    DalrarelLogger.Warn("AppManager break work. Can't determine general station!");
                    PluginContext.Operations.AddErrorMessage("Не удалось определить признак главной станции.", PaymentTypeProvider.getSenderName4Notification());
                }

                subscriptions.Add(new BillChequeExtender(propertyHolder));
                // Stop-list changes detected by the notifier reach LocalObserver, which forwards a
                // change event through monoConnector.
                subscriptions.Add(new StopListChangeNotifier(new LocalObserver(monoConnector)));
                
                CommonServiceRegistry.OrderCachingTimer = new OrderCachingTimer(CommonServiceRegistry.OrderCachingService, monoConnector);
                // generateOrderObservers returns a collection of disposables, and AddRange keeps
                // all of them for Dispose.
                subscriptions.AddRange(new OrderObserver(dbManager, dBConnectionHolder.getDbPath(), webSocketPipe, CommonServiceRegistry.OrderCachingService).generateOrderObservers());

                // These two objects are created without keeping a reference, so any effect they
                // have must come from their constructors.
                new PluginInfoManager();
                new FiscalCheckListener(propertyHolder);

                // Logged last, after every service is built; its own failures never escape, see
                // printSystemInfo.
                printSystemInfo();
            }
            catch (Exception e)
            {
                DalrarelLogger.Error("Plugin initialization problems...", e);
                // The upload id is "emergency_rId_" plus RESTO_ID, e.g. restaurant 42 gives
                // "emergency_rId_42", tagged with the reason "appInitFailed". The exception is
                // then rethrown to the host.
                CommonServiceRegistry.LogsRestoLogic.PerformGetLogs("emergency_rId_" + propertyHolder.getRestoId(), null, "appInitFailed");
                throw e;
            }
        }

        /// <summary>
        /// миграция БД: основной метод, без каких либо ухищрений
        /// </summary>
        /// <param name="dbPath">путь к базе, "как есть"</param>
        private void MigrateDatabase(string dbPath)
        {
            // The connection lives only for the using block and is disposed once Migrate returns
            // or throws.
            using (var sqliteConnection =
                new Microsoft.Data.Sqlite.SqliteConnection($"Data Source={dbPath};"))
            {
                // собираем путь к "папке" evolve - /evolve/migrations

                var evolveDbBasePath =
                    Path.Combine(Consts.RESTO_PLACE, @"evolve/migrations");

                // Scripts are read from evolve/migrations under Consts.RESTO_PLACE, and Evolve's
                // progress messages go to the plugin log. IsEraseDisabled = true prevents Evolve's
                // erase command from dropping the database.
                Evolve evolve = new Evolve(sqliteConnection, msg => DalrarelLogger.Info(msg))
                {
                    // где у нас скрипты для миграции - эти папки указываем
                    Locations = new[] { evolveDbBasePath },
                    IsEraseDisabled = true
                };

                // Applies any pending scripts. A failed script throws, and the exception
                // propagates into Init's catch.
                evolve.Migrate();   
            }
        }

        /// <summary>
        /// Logs OS, machine and process details. Any exception here is caught and ignored, so this
        /// diagnostic step never stops Init.
        /// </summary>
        private void printSystemInfo()
        {
            try
            {
                OperatingSystem info = Environment.OSVersion;
                DalrarelLogger.Info("===== Operating System Information =====");
                DalrarelLogger.Info("****************************************");
                DalrarelLogger.Info(info.Platform.ToString());
                DalrarelLogger.Info(info.ServicePack);
                DalrarelLogger.Info(info.Version.ToString());
                DalrarelLogger.Info(info.VersionString);
                DalrarelLogger.Info("MachineName: " + Environment.MachineName);
                DalrarelLogger.Info("Is64BitOperatingSystem: " + Environment.Is64BitOperatingSystem.ToString());
                DalrarelLogger.Info("ProcessorCount: " + Environment.ProcessorCount.ToString());
                DalrarelLogger.Info("UserName: " + Environment.UserName);
                DalrarelLogger.Info("Amount of physical memory mapped to the process context: " + Environment.WorkingSet.ToString());
                DalrarelLogger.Info("****************************************");
            }
            catch (Exception ignored) {}
        }

        /// <summary>
        /// Only warns the operator and does not stop Init; stopping is decided by
        /// isFoundProperties.
        /// </summary>
        private void showEmptyPropertiesInfo()
        {
            testProperty(propertyHolder.getSocketUrl(), "SOCKET_URL");
            testProperty(propertyHolder.getMonoUrl(), "MONO_URL");
            testProperty(propertyHolder.getRestoId(), "RESTO_ID");
            testProperty(propertyHolder.getSecretKey(), "SECRET_KEY");
            testProperty(propertyHolder.getPinOfPaymentUser(), "PLUGIN_USER");
        }

        /// <summary>
        /// Both null and "" count as missing. descr is the key name shown to the operator in the
        /// error message.
        /// </summary>
        private void testProperty(string val, string descr)
        {
            if (string.IsNullOrEmpty(val))
            {
                PluginContext.Operations.AddErrorMessage("Не найдено свойство " + descr + " в конфигурационном файле для инициализации плагина. Обратитесь к документации.", PaymentTypeProvider.getSenderName4Notification());
            }
        }

        /// <summary>
        /// Dumps host reference data to the log: products, restaurant, terminal, terminal group,
        /// categories, taxes, users, points of sale, tables, sections and payment types.
        /// </summary>
        private void LogRestoInfo()
        {
            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetAllProducts =====>>>>>");
            // The header begins with ";" and every product row begins with ";", so the columns
            // line up with this header when the log is read as semicolon-separated text.
            DalrarelLogger.Info(";id;Description;DescriptionForeign;FastCode;ForeignName;FullName;KitchenName;MeasuringUnitName;Name;Number;CanSetOpenPrice;CategoryId;CategoryName;FoodValueCaloricity;FoodValueCarbohydrate;FoodValueFat;FoodValueProtein;IsActive;MenuIndex;Price;TaxPercent;Type");
            IList<IProduct> allProducts = PluginContext.Operations.GetAllProducts();
            foreach (IProduct dish in allProducts)
            {
                // A product without a category logs the literal text "null" in both category
                // columns.
                string categoryId = "null";
                string categoryName = "null";
                IProductCategory category = dish.Category;
                if (category != null)
                {
                    categoryId = category.Id.ToString();
                    categoryName = category.Name;
                }
                DalrarelLogger.Info(";" + dish.Id + ";" + dish.Description + ";" + dish.DescriptionForeign + ";" + dish.FastCode + ";" + dish.ForeignName + ";" + dish.FullName + ";" + dish.KitchenName + ";" + dish.MeasuringUnitName + ";" + dish.Name + ";" + dish.Number + ";" + dish.CanSetOpenPrice + ";" + categoryId + ";" + categoryName + ";" + dish.FoodValueCaloricity + ";" + dish.FoodValueCarbohydrate + ";" + dish.FoodValueFat + ";" + dish.FoodValueProtein + ";" + dish.IsActive + ";" + dish.MenuIndex + ";" + dish.Price + ";" + dish.TaxPercent + ";" + dish.Type);
            }

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetHostRestaurant =====>>>>>");
            DalrarelLogger.Info(PluginContext.Operations.GetHostRestaurant().ToString());
            DalrarelLogger.Info(PluginContext.Operations.GetHostRestaurant().CompanyName);
            DalrarelLogger.Info(PluginContext.Operations.GetHostRestaurant().DepartmentId.ToString());
            DalrarelLogger.Info(PluginContext.Operations.GetHostRestaurant().CrmId.ToString());

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetHostTerminal =====>>>>>");
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminal().ToString());
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminal().Name);
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminal().Id.ToString());

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetHostTerminalsGroup =====>>>>>");
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminalsGroup().ToString());
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminalsGroup().Name);
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminalsGroup().Id.ToString());
            DalrarelLogger.Info(PluginContext.Operations.GetHostTerminalsGroup().ServicePrintOnOrderExit.ToString());

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetProductCategories =====>>>>>");
            foreach (IProductCategory curCategory in PluginContext.Operations.GetProductCategories())
            {
                DalrarelLogger.Info(curCategory.Id + ", " + curCategory.Name);
            }

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetTaxCategories =====>>>>>");
            foreach (ITaxCategory taxCategory in PluginContext.Operations.GetTaxCategories())
            {
                DalrarelLogger.Info(taxCategory.Id + ", " + taxCategory.Name + ", " + taxCategory.VatPercent);
            }

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetUsers =====>>>>>");
            foreach (IUser user in PluginContext.Operations.GetUsers())
            {
                DalrarelLogger.Info(user.Id + ", " + user.Name + ", " + user.Card + ", " + user.CellPhone + ", " + user.IsSessionOpen);
            }
                
            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetHostTerminalPointsOfSale =====>>>>>");
            foreach (IPointOfSale pos in PluginContext.Operations.GetHostTerminalPointsOfSale())
            {
                DalrarelLogger.Info(pos.Id + ", " + pos.Name);
            }

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetTables =====>>>>>");
            foreach (ITable table in PluginContext.Operations.GetTables())
            {
                DalrarelLogger.Info(table.Id + " " + table.Number);
            }

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetRestaurantSections =====>>>>>");
            foreach (IRestaurantSection section in PluginContext.Operations.GetRestaurantSections())
            {
                // Each section is logged on one line, with its table ids joined by commas.
                List<string> tableIds = new List<ITable>(section.Tables).ConvertAll(input => input.Id.ToString());

                DalrarelLogger.Info(section.Id + " " + section.Name + ", tables: " + CollectionUtils<string>.makeStringFromListElements(tableIds, ","));
            }

            DalrarelLogger.Info("");
            DalrarelLogger.Info("GetPaymentTypes =====>>>>>");

            foreach (IPaymentType paymentType in PluginContext.Operations.GetPaymentTypes())
            {
                DalrarelLogger.Info("found paymentType: " + paymentType.Kind + ", name: " + paymentType.Name + ", CanBeExternalProcessed: " + paymentType.CanBeExternalProcessed + ", CanDisplayChange: " + paymentType.CanDisplayChange + ", DiscountType: " + paymentType.DiscountType + ", Id: " + paymentType.Id + ", IsCombinable: " + paymentType.IsCombinable + ", IsEnabled: " + paymentType.IsEnabled + ", IsHidden: " + paymentType.IsHidden + ", OpenCashDrawerOnPay: " + paymentType.OpenCashDrawerOnPay);
            }
        }

        /// <summary>
        /// Logs the host's IsMainTerminal setting for diagnostics.
        /// </summary>
        private bool IsGeneralMashine()
        {
            bool isMainTerminal = PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal;
            DalrarelLogger.Info("GetHostTerminalSettings().IsMainTerminal: " + isMainTerminal);
            return true;
        }

        /// <summary>
        /// Releases the pipe first, then the property holder and connection holder, then the
        /// subscriptions in the order Init added them.
        /// </summary>
        public void Dispose()
        {
            webSocketPipe?.Dispose();
            propertyHolder?.Dispose();
            dBConnectionHolder?.Dispose();
            foreach (var subscription in subscriptions)
            {
                subscription.Dispose();
            }
        }

        /// <summary>
        /// Bridges stop-list notifications to mono. The incoming message is only logged, and each
        /// update sends a new StopListChangeEventResponse.
        /// </summary>
        private class LocalObserver : Observer<String>
        {
            private readonly MonoConnector monoConnector;

            public LocalObserver(MonoConnector monoConnector)
            {
                this.monoConnector = monoConnector;
            }

            public void Update(string message)
            {
                DalrarelLogger.Info("Detect change stopList: " + message);
                monoConnector.SendChangeEvent(new StopListChangeEventResponse());
            }
        }
    }
}
