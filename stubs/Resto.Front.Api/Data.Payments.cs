// Stand-in for the host's payment data types.
using System;

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        Guid Id { get; }
        string Name { get; }
        PaymentTypeKind Kind { get; }
        bool CanBeExternalProcessed { get; }
        bool CanDisplayChange { get; }
        bool IsCombinable { get; }
        bool IsEnabled { get; }
        bool IsHidden { get; }
        bool OpenCashDrawerOnPay { get; }
        string DiscountType { get; }
    }

    public enum PaymentTypeKind
    {
        Cash,
        External
    }

    public interface IPaymentItem
    {
        IPaymentType Type { get; }
        decimal Sum { get; }
        string Status { get; }
        object AdditionalData { get; }
    }

    public class CardPaymentItemAdditionalData
    {
        public string CardNumber { get; set; }
    }
}
