using Resto.Front.Api.qualaTec.mono.processors.logic.pay;
using Resto.Front.Api.Data.Organization;
using ObjectDumping;
using Resto.Front.Api.qualaTec.mono.processors.logic.order;

namespace Resto.Front.Api.qualaTec.mono.common
{
    /// <summary>
    /// A static registry of shared services. Every property starts as null until startup code
    /// assigns it, so a read before that assignment yields null. All users share one instance of
    /// each service.
    /// </summary>
    public class CommonServiceRegistry
    {
        /// <summary>
        /// Хранилище свойств
        /// </summary>
        public static PropertyHolder PropertyHolder { get; set; }
        
        /// <summary>
        /// Провайдер системных свойств
        /// </summary>
        public static SystemPropertiesProvider SystemPropertiesProvider { get; set; }
        
        /// <summary>
        /// Информация о версии.
        /// </summary>
        public static VersionInfo VersionInfo { get; set; }
        
        /// <summary>
        /// Прослойка для логов.
        /// </summary>
        public static LogsRestoLogic LogsRestoLogic { get; set; }
        
        /// <summary>
        /// Прослойка для получения информации о меню RestoFront.
        /// </summary>
        public static MenuInfoLogic MenuInfoLogic { get; set; }

        /// <summary>
        /// Прослойка для получени информации об операциях заказа RestoFron.
        /// </summary>
        public static qualaTec.logic.OrderInfoLogic OrderInfoLogic { get; set; }

        /// <summary>
        /// Прослойка провайдер для обработки операци оплаты.
        /// </summary>
        public static PayOrderLogicProvider PayOrderLogicProvider { get; set; }

        /// <summary>
        /// Прослойка для получения информации о категориях RestoFron.
        /// </summary>
        public static CategoriesInfoLogic CategoriesInfoLogic { get; set; }

        /// <summary>
        /// Прослойка для получения информации об операциях юзеров RestoFron.
        /// </summary>
        public static UsersInfoLogic UsersInfoLogic { get; set; }

      

        /// <summary>
        /// Проверка продуктов.
        /// </summary>
        public static ProductCheckerService ProductCheckerService { get; set; }

        /// <summary>
        /// Создание заказа.
        /// </summary>
        public static OrderCreationService OrderCreationService { get; set; }

        /// <summary>
        /// Логика по оплатам ресторана.
        /// </summary>
        public static qualaTec.logic.PayOrderLogic PayOrderLogic { get; set; }

        /// <summary>
        /// Логика обработки оплаты доставот.
        /// </summary>
        public static PayDeliveryOrderLogic PayDeliveryOrderLogic { get; set; }

        /// <summary>
        /// Данные на которых выполняются запросы к ресторану.
        /// </summary>
        public static Data.Security.ICredentials Credentials { get; set; }

        /// <summary>
        /// Сервис кеширования заказов.
        /// </summary>
        public static OrderCachingService OrderCachingService { get; set; }

        /// <summary>
        /// Таймер, по которому обновляются заказы в кеше.
        /// </summary>
        public static OrderCachingTimer OrderCachingTimer { get; set; }
    }
}
