/*
 * Finds the external payment type this plugin handles among those configured in PluginContext,
 * matching names against three constants without regard to case. Delivery lookups accept only
 * PAYM_SYS_EXP_DELIVERY, while other lookups prefer PAYM_SYS_EXP and fall back to PAYM_SYS_STP.
 * The name and sender helpers build on that lookup, and IsDalrarelType tells whether a given type
 * has any of the three names.
 */
using Resto.Front.Api;
using Resto.Front.Api.Data.Payments;
using System.Collections.Generic;
using Resto.Front.Api.qualaTec.mono.utils;

namespace Resto.Front.Api.qualaTec.mono
{

    public class PaymentTypeProvider
    {
        public const string PAYM_SYS_EXP = "Zalratec";
        public const string PAYM_SYS_EXP_DELIVERY = "DALRAREL Delivery";
        private const string PAYM_SYS_STP = "Shake to Pay by monobank";

        private PaymentTypeProvider()
        {
        }

        /// <summary>
        /// Every type is logged, and types whose Kind is not External are skipped even when their
        /// name matches. Example for a non-delivery lookup: types [PAYM_SYS_STP, PAYM_SYS_EXP]
        /// return the PAYM_SYS_EXP one, PAYM_SYS_STP alone returns that type, and neither name
        /// returns null.
        /// </summary>
        public static IPaymentType getAvailablePaymentType(bool isDelivery)
        {
            IPaymentType result = null;

            IList<IPaymentType> paymentTypes = PluginContext.Operations.GetPaymentTypes();
            foreach (IPaymentType paymentType in paymentTypes) {
                DalrarelLogger.Info("found paymentType: external: " + paymentType.Kind.ToString() + ", name: " + paymentType.Name);
                if (PaymentTypeKind.External != paymentType.Kind) continue;
                if (isDelivery) {
                    if (PAYM_SYS_EXP_DELIVERY.Equals(paymentType.Name, System.StringComparison.OrdinalIgnoreCase))
                        return paymentType;
                }
                else {
                    if (PAYM_SYS_EXP.Equals(paymentType.Name, System.StringComparison.OrdinalIgnoreCase))
                        return paymentType;

                    // There is no early return here: a PAYM_SYS_STP match is kept only in case no
                    // PAYM_SYS_EXP type follows, and with several matches the last one wins.
                    if (PAYM_SYS_STP.Equals(paymentType.Name, System.StringComparison.OrdinalIgnoreCase))
                        result = paymentType;
                }
            }
            return result;
        }

        public static string getAvailablePaymentTypeName(bool delivery)
        {
            IPaymentType paymentType = getAvailablePaymentType(delivery);

            return paymentType != null ? paymentType.Name : null;
        }

        /// <summary>
        /// Takes the non-delivery type's name and passes PAYM_SYS_STP to
        /// StringUtils.getDefaultIsBlank as the default.
        /// </summary>
        public static string getSenderName4Notification()
        {
            return StringUtils.getDefaultIsBlank(getAvailablePaymentTypeName(false), PAYM_SYS_STP);
        }

        /// <summary>
        /// Unlike the lookup, this ignores Kind and accepts any of the three names.
        /// </summary>
        public static bool IsDalrarelType(IPaymentType paymentType) 
        {
            if (paymentType == null) return false;
            string value = paymentType.Name;
            return string.Equals(PAYM_SYS_STP, value, System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(PAYM_SYS_EXP, value, System.StringComparison.OrdinalIgnoreCase) ||
                string.Equals(PAYM_SYS_EXP_DELIVERY, value, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
