/*
 * Produces a numbered, human-readable diagnostic report on how the plugin is set up. It combines
 * two kinds of input. Some state is pushed in through setters: server connection, the payment
 * user's PIN, the plugin version and three server-side flags. The rest is queried live from the
 * host when the report is built: payment types, order rounding, whether this is the main terminal,
 * tables and PIN authentication. Setters should run before getDiagnosticInfo. Until they do, the
 * version prints empty, the connection shows "ні" and the additional-settings lines print "--".
 * One shared instance is used, obtained through GetInstance.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.qualaTec.mono;
using Resto.Front.Api.qualaTec.mono.processors.dto;
using Resto.Front.Api.qualaTec.mono.processors.logic.handlers;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec
{
    public class DiagnosticPluginHelper
    {
        /// <summary>
        /// Lock object that serialises first creation of the shared instance.
        /// </summary>
        private static readonly object _locker = new object();
        private static DiagnosticPluginHelper _instance;
        /// <summary>
        /// False until setHasConnectToServer(true). While false, every additional-settings line
        /// prints "--" instead of a yes/no answer.
        /// </summary>
        private bool hasConnectToServer;
        /// <summary>
        /// Null until set. While null, CheckPermissions reports failure without calling the host.
        /// </summary>
        private string pinOfPaymentUser;
        private string pluginVersionInfo;

        private bool paymentAllowed;
        private bool printQrOnPrecheckEnabled;
        private bool printQrOnDeliveryEnabled;

        /// <summary>
        /// Double-checked creation. The outer test skips the lock once the instance exists. The
        /// inner test stops a second thread that was waiting on the lock from creating another
        /// instance.
        /// </summary>
        public static DiagnosticPluginHelper GetInstance()
        {
            if (_instance == null)
            {
                lock (_locker)
                {
                    if (_instance == null)
                    {
                        _instance = new DiagnosticPluginHelper();
                    }
                }
            }

            return _instance;
        }

        /// <summary>
        /// Each numbered line increments numberOfParagraph, so items run from 1 to 10. The two QR
        /// sub-lines start with "-" and take no number. Item 7 is printed as "так" with no check.
        /// Each yes/no comes from GetLogicMessagePart, so a new item needs its own
        /// ++numberOfParagraph to keep the numbering continuous.
        /// </summary>
        public string getDiagnosticInfo()
        {
            // The result for false is judged by the main payment-type rules (item 4), and the
            // result for true by the delivery rules (item 10).
            var mainPaymentType = PaymentTypeProvider.getAvailablePaymentType(false);
            var deliveryPaymentType = PaymentTypeProvider.getAvailablePaymentType(true);

            // Item 6 reports compatible only when rounding down of the order sum is turned off,
            // hence the negation below.
            var isRoundingDownOrderSum = PluginContext.Operations.GetHostRestaurant().IsRoundingDownOrderSum;
            var numberOfParagraph = 0;

            var isTheMainTerminal = PluginContext.Operations.GetHostTerminalSettings().IsMainTerminal;
            return
                "ОСНОВНІ НАЛАШТУВАННЯ:\n\n"
                + string.Format("  {0}. Версія плагіна:\t\t\t\t\t{1}\n", ++numberOfParagraph, pluginVersionInfo)
                + string.Format("{0}. З’єднання з сервером встановлено:\t\t\t", ++numberOfParagraph) + GetLogicMessagePart(hasConnectToServer) + "\n"
                + string.Format("{0}. Плагін встановлено на головній станції: \t\t\t", ++numberOfParagraph) + GetLogicMessagePart(isTheMainTerminal) + "\n"
                + string.Format("{0}. Налаштування основного типу оплати коректні: \t\t", ++numberOfParagraph) + GetLogicMessagePart(IsMainPaymentTypeCorrect(mainPaymentType)) + "\n"
                + string.Format("{0}. Налаштування віртуального касира коректні: \t\t", ++numberOfParagraph) + GetLogicMessagePart(CheckPermissions()) + "\n"
                + string.Format("{0}. Налаштування заокруглення суми замовлення сумісні: \t", ++numberOfParagraph) + GetLogicMessagePart(!isRoundingDownOrderSum) + "\n"
                + string.Format("{0}. Додаткові дані для фіскального чека передаються: \tтак\n", ++numberOfParagraph)
                + string.Format("{0}. Нумерація столів коректна (немає дублів): \t\t", ++numberOfParagraph) + GetLogicMessagePart(IsTablesValid()) + "\n"
                + "\n"
                + "ДОДАТКОВІ НАЛАШТУВАННЯ:\n\n"
                + string.Format("{0}. Оплату замовлень в закладі дозволено: \t\t\t", ++numberOfParagraph) + GetBoolAsStringWithCheckConnection(paymentAllowed) + "\n"
                + "- Платіжний QR-код на пречеку активовано: \t\t" + GetBoolAsStringWithCheckConnectionAndPaymentAllowed(printQrOnPrecheckEnabled) + "\n"
                + "- Платіжний QR-код на накладній доставки активовано: \t" + GetBoolAsStringWithCheckConnectionAndPaymentAllowed(printQrOnDeliveryEnabled) + "\n"
                + string.Format("{0}. Налаштування типу оплати для Dark Kitchen коректні: \t", ++numberOfParagraph) + GetLogicMessagePart(IsDeliveryPaymentTypeCorrect(deliveryPaymentType)) + "\n";
        }

        /// <summary>
        /// Counts tables and distinct table numbers. For numbers 1, 2, 2 the counts are 3 and 2, so
        /// the result is false. An empty table list gives 0 == 0, which counts as valid.
        /// </summary>
        private static bool IsTablesValid()
        {
            var result = TableInfoCommandHandler.GetTables();
            var tablesCount = result.Count;
            var tablesNumbersCount = result.Select(e => e.Number).Distinct().Count();
            return tablesCount == tablesNumbersCount;
        }

        /// <summary>
        /// Null gives false. Otherwise every condition must hold: the exact name constant, External
        /// kind and external processing, hidden and disabled, not combinable, no change display and
        /// no cash drawer opening.
        /// </summary>
        private bool IsMainPaymentTypeCorrect(IPaymentType paymentType)
        {
            if (paymentType == null) return false;

            var currentName = paymentType.Name;
            var nameEquals = PaymentTypeProvider.PAYM_SYS_EXP.Equals(currentName);

            return nameEquals
                   && paymentType.Kind == PaymentTypeKind.External
                   && paymentType.CanBeExternalProcessed
                   && paymentType.IsHidden
                   && !paymentType.IsEnabled
                   && !paymentType.IsCombinable
                   && !paymentType.CanDisplayChange
                   && !paymentType.OpenCashDrawerOnPay;
        }

        /// <summary>
        /// Unlike the main type, this one must be visible and enabled, and combinability is not
        /// checked. A null input gives false.
        /// </summary>
        private bool IsDeliveryPaymentTypeCorrect(IPaymentType paymentType)
        {
            if (paymentType == null) return false;

            var currentName = paymentType.Name;
            var nameEquals = PaymentTypeProvider.PAYM_SYS_EXP_DELIVERY.Equals(currentName);

            return nameEquals
                   && paymentType.Kind == PaymentTypeKind.External
                   && paymentType.CanBeExternalProcessed
                   && !paymentType.IsHidden
                   && paymentType.IsEnabled
                   && !paymentType.CanDisplayChange
                   && !paymentType.OpenCashDrawerOnPay;
        }

        /// <summary>
        /// Returns false when no PIN is set or the host rejects it with AuthenticationException;
        /// that exception is logged as a warning. Other exceptions from AuthenticateByPin propagate
        /// to the caller. PermissionChecker.Check runs only after a successful authentication.
        /// </summary>
        private bool CheckPermissions()
        {
            ICredentials credentials = null;
            var authenticateByPinHasMade = false;

            try
            {
                if (pinOfPaymentUser != null)
                {
                    credentials = PluginContext.Operations.AuthenticateByPin(pinOfPaymentUser);
                    authenticateByPinHasMade = true;
                }
            }
            catch (AuthenticationException e)
            {
                DalrarelLogger.Warn("wrong pinOfPaymentUser: " + e);
                authenticateByPinHasMade = false;
            }

            if (!authenticateByPinHasMade)
            {
                return false;
            }

            return PermissionChecker.Check(credentials);
        }

        private string GetLogicMessagePart(bool flag)
        {
            return flag ? "так" : "ні  ";
        }

        /// <summary>
        /// Used for settings that come from the server, which mean nothing while it is unreachable.
        /// </summary>
        private string GetBoolAsStringWithCheckConnection(bool setting)
        {
            return hasConnectToServer ? GetLogicMessagePart(setting) : "--";
        }

        /// <summary>
        /// The QR sub-settings also depend on payment being allowed, so they show "--" unless both
        /// flags are true.
        /// </summary>
        private string GetBoolAsStringWithCheckConnectionAndPaymentAllowed(bool setting)
        {
            return hasConnectToServer && paymentAllowed ? GetLogicMessagePart(setting) : "--";
        }

        public void setPinOfPaymentUser(string pinOfPaymentUser)
        {
            this.pinOfPaymentUser = pinOfPaymentUser;
        }

        public void SetPluginVersion(string pluginVersionInfo)
        {
            this.pluginVersionInfo = pluginVersionInfo;
        }

        public void setHasConnectToServer(bool connectToServer)
        {
            hasConnectToServer = connectToServer;
        }

        /// <summary>
        /// settings must be non-null. All three flags are replaced together on each call.
        /// </summary>
        public void SetSettings(SetSettingsDto settings)
        {
            printQrOnPrecheckEnabled = settings.PrintPrecheckQr;
            printQrOnDeliveryEnabled = settings.PrintDeliveryPrecheckQr;
            paymentAllowed = settings.PaymentAllowed;
        }
    }
}
