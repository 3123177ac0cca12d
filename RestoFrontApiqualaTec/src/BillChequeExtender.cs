/*
 * Adds a centred block to the bottom of bill cheques. The block holds a text line, a QR code and
 * another text line. The constructor subscribes to the front's bill-cheque printing notification.
 * For each order id, the handler reads PropertyHolder settings and returns a BillCheque whose
 * AfterFooter carries that block. Delivery and non-delivery orders are switched on by separate
 * flags. If printing is off, or any of the two messages or the URL template is null, an empty
 * BillCheque is returned instead. The subscription lasts until Dispose is called.
 */
using Resto.Front.Api.Data.Cheques;
using Resto.Front.Api.qualaTec.mono.utils;
using System;
using System.Xml.Linq;

namespace Resto.Front.Api.qualaTec
{
    // Класс отвечает за расширение чеков(добавленив QR-коду в нижнюю часть).
    internal sealed class BillChequeExtender : IDisposable
    {
        /// <summary>
        /// Handle returned by Subscribe; disposing it detaches the printing handler.
        /// </summary>
        private readonly IDisposable subscription;

        private readonly PropertyHolder propertyHolder;

        /// <summary>
        /// Placeholder replaced with the order id inside the configured QR URL template.
        /// </summary>
        private const string BILL_ID_MAKROS = "{orderId}";

        internal BillChequeExtender(PropertyHolder propertyHolder)
        {
            this.propertyHolder = propertyHolder;
            // The handler is live as soon as the constructor returns, so PropertyHolder must
            // already be usable at that point.
            subscription = PluginContext.Notifications.BillChequePrinting.Subscribe(arg => AddBillChequeExtensions(arg));
        }

        /// <summary>
        /// Метод, расширяющий чек дополнительными полями.
        /// </summary>
        /// <param name="orderId">Id счета</param>
        private BillCheque AddBillChequeExtensions(Guid orderId)
        {
            DalrarelLogger.Info("AddBillChequeExtensions for orderId: " + orderId);
            // The order's delivery kind only chooses which of the two enable flags is consulted;
            // the remaining settings are shared.
            bool deliveryOrder = OrderUtils.IsDeliveryOrder(PluginContext.Operations.TryGetOrderById(orderId));
            bool isAllowPrintingQrToPrecheck = deliveryOrder
                ? propertyHolder.isEnableDeliveryPrintQrToPrecheck()
                : propertyHolder.isEnablePrintQrToPrecheck();
            if (!isAllowPrintingQrToPrecheck)
            {
                DalrarelLogger.Info("deliveryOrder: " + deliveryOrder + ", isEnablePrintQrToPrecheck is false!");
                // An empty BillCheque leaves the printed cheque without extra content.
                return new BillCheque();
            }

            string beforeQrMessage = propertyHolder.getPrintQrPrecheckTitleMessage();
            if (beforeQrMessage == null)
            {
                DalrarelLogger.Info("beforeQrMessage is null, print qr block!");
                return new BillCheque();
            }

            string afterQrMessage = propertyHolder.getPrintQrPrecheckFooterMessage();
            if (afterQrMessage == null)
            {
                DalrarelLogger.Info("afterQrMessage is null, print qr block!");
                return new BillCheque();
            }

            string precheckUrl = propertyHolder.getPrintQrPrecheckUrl();
            if (precheckUrl == null)
            {
                DalrarelLogger.Info("PrintQrPrecheckUrl is null, print qr block!");
                return new BillCheque();
            }

            // Every occurrence of the placeholder is replaced with the Guid in its default
            // hyphenated form, for example "pay?o={orderId}" becomes "pay?o=" followed by the
            // 36-character id; a template without the placeholder is used as is.
            string qrLinkCode = precheckUrl.Replace(BILL_ID_MAKROS, orderId.ToString());

            DalrarelLogger.Info("Before attach BillCheque, QR_Code_Link is: "
                + qrLinkCode
                + ", text before qr: "
                + beforeQrMessage
                + ", text after qr: "
                + afterQrMessage);

            // Builds the printer markup: an outer center/doc element wrapping three centred
            // children, wrapped text, the qrcode payload and wrapped text, in that order.
            return new BillCheque
            {
                AfterFooter = new XElement("center", new XElement("doc",
                    new XElement("center", new XElement("wrap", beforeQrMessage)),
                    new XElement("center", new XElement("qrcode", qrLinkCode)),
                    new XElement("center", new XElement("wrap", afterQrMessage))
                ))
            };
        }

        public void Dispose()
        {
            subscription.Dispose();
        }
    }
}
