/*
 * Checks through PluginContext.Operations whether the user behind a set of credentials holds every
 * permission code listed in ROLES. Check asks for all 25 codes in one call; only when that fails
 * does it repeat the check code by code to log which ones are missing. CheckPermissions always
 * checks each code separately and returns the results as name/enabled pairs that serialize to
 * JSON.
 */
using Newtonsoft.Json;
using Resto.Front.Api.Data.Security;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.qualaTec.mono.utils
{
    public class PermissionChecker
    {
        /// <summary>
        /// Keys are the permission codes passed to CheckPermissions; the values are only readable
        /// labels used in warning logs. Editing a value changes no check, while adding a key makes
        /// that permission required by Check and adds an entry to every CheckPermissions result.
        /// </summary>
        public static readonly Dictionary<string, string> ROLES = new Dictionary<string, string>
        {
            { "B_CEXORD", "Создавать внешние заказы" },
            { "F_AOT", "Создавать и редактировать заказы других официантов" },
            { "F_PAW", "Принимать оплату в качестве официанта" },
            { "PS_ADM", "Проводить административные операции с платежными системами" },
            { "F_CHO", "Открывать заказы в качестве официанта" },
            { "F_OMO", "Открывать несколько заказов на один стол" },
            { "F_ID", "Устанавливать надбавку и скидку для заказа" },
            { "F_CMP", "Сменять номер стола с отпечатанными блюдами" },
            { "F_IDCN", "Устанавливать надбавку и скидку по карте гостя без прокатки карты" },
            { "F_IDGC", "Устанавливать надбавку и скидку по карте гостя" },
            { "F_APIO", "F_APIO	Авторизовывать кассовые внесения и изъятия" },
            { "F_CASH", "F_CASH	Принимать платежи" },
            { "F_CLOR", "F_CLOR	Просматривать закрытые заказы" },
            { "F_CLOS", "F_CLOS	Просматривать суммы в закрытых заказах" },
            { "F_PRPRE", "F_PRPRE	Проводить предоплату" },
            { "F_CGC", "F_CGC	Изменять количество гостей" },
            { "F_DNPI", "F_DNPI	Удалять неотпечатанные строки" },
            { "F_CCB", "F_CCB	Авторизовывать опасные операции, связанные с отменой пречека" },
            { "F_REP", "F_REP	Авторизовывать удаление предоплаты" },
            { "F_COW", "F_COW	Авторизовывать перенос заказа другому официанту" },
            { "F_CPOTB", "F_CPOTB	Распечатывать пречек на заказы других официантов" },
            { "D_DEP", "D_DEP	Удалять внешние платежи" },
            { "F_EFA", "Дозволяти вводити дробову кількість товару" },
            { "F_MPR", "Обʼєднувати столи з віддрукованими стравами" },
            { "F_APA", "Підтверджувати нарахування бонусних балів" }
        };

        public static bool Check(ICredentials credentials)
        {
            var user = PluginContext.Operations.GetUser(credentials);
            // In AllPermissions mode the result is true only if the user has every key, so a
            // single missing code makes it false.
            var hasPermission = PluginContext.Operations.CheckPermissions(user, ROLES.Keys.ToArray(), PermissionsCheckMode.AllPermissions, null);

            DalrarelLogger.Info(string.Format("RoleCheck for all roles ==> {0}", hasPermission));
            // Logging code by code costs 25 more permission calls, so it runs only when the
            // combined check fails.
            if (!hasPermission)
            {
                LogUserRoles(user);
            }

            return hasPermission;
        }

        private static void LogUserRoles(IUser user)
        {
            ROLES.ToList().ForEach(e => {
                // Each code is checked alone, so the warnings show exactly which codes the user
                // lacks, together with their labels.
                var hasPermission = PluginContext.Operations.CheckPermissions(user, new string[] { e.Key }, PermissionsCheckMode.AllPermissions, null);
                DalrarelLogger.Warn(string.Format("RoleCheck for {0} {1} ==> {2}", e.Key, e.Value, hasPermission));
            });
        }

        /// <summary>
        /// One entry of the CheckPermissions result; the JsonProperty names make it serialize as
        /// {"name":"F_CASH","enabled":true}.
        /// </summary>
        public class PermissionStatus
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("enabled")]
            public bool Enabled { get; set; }
        }
        
        /// <summary>
        /// Unlike Check, this returns a status for every code whatever the outcome, at the cost of
        /// one permission call per code; an empty ROLES would give an empty list.
        /// </summary>
        public static List<PermissionStatus> CheckPermissions(ICredentials credentials)
        {
            var statuses = new List<PermissionStatus>();
            var user = PluginContext.Operations.GetUser(credentials);
            foreach (var role in ROLES.Keys) {
                var hasPermission = PluginContext.Operations.CheckPermissions(user, new string[] { role }, PermissionsCheckMode.AllPermissions, null);
                statuses.Add(new PermissionStatus { Name= role, Enabled = hasPermission });
            }
            return statuses;
        }
    }
}
