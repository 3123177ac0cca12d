
/*
 * Answers two delivery questions: whether PropertyHolder enables printing the delivery QR on the
 * precheck, and whether a delivery payment type is configured.
 */
namespace Resto.Front.Api.qualaTec.mono
{
    public class DeliveryHelper
    {
        private PropertyHolder propertyHolder;

        public DeliveryHelper(PropertyHolder propertyHolder)
        {
            this.propertyHolder = propertyHolder;
        }

        internal bool isEnablePrintDeliveryQr()
        {
            return propertyHolder.isEnableDeliveryPrintQrToPrecheck();
        }

        /// <summary>
        /// Runs the full payment type lookup, including its logging, on every call.
        /// </summary>
        internal bool isFoundDeliveryPaymentType() => PaymentTypeProvider.getAvailablePaymentType(true) != null;
    }

}
