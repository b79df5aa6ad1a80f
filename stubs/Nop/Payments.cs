// Stand-in for the host program (nopCommerce 4.30): the payment method interface with its request and result types.
using System.Collections.Generic;
using Microsoft.AspNetCore.Http;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;
using Nop.Services.Plugins;

namespace Nop.Services.Payments
{
    public interface IPaymentMethod : IPlugin
    {
        ProcessPaymentResult ProcessPayment(ProcessPaymentRequest processPaymentRequest);

        void PostProcessPayment(PostProcessPaymentRequest postProcessPaymentRequest);

        bool HidePaymentMethod(IList<ShoppingCartItem> cart);

        decimal GetAdditionalHandlingFee(IList<ShoppingCartItem> cart);

        CapturePaymentResult Capture(CapturePaymentRequest capturePaymentRequest);

        RefundPaymentResult Refund(RefundPaymentRequest refundPaymentRequest);

        VoidPaymentResult Void(VoidPaymentRequest voidPaymentRequest);

        ProcessPaymentResult ProcessRecurringPayment(ProcessPaymentRequest processPaymentRequest);

        CancelRecurringPaymentResult CancelRecurringPayment(CancelRecurringPaymentRequest cancelPaymentRequest);

        bool CanRePostProcessPayment(Order order);

        IList<string> ValidatePaymentForm(IFormCollection form);

        ProcessPaymentRequest GetPaymentInfo(IFormCollection form);

        string GetPublicViewComponentName();

        bool SupportCapture { get; }

        bool SupportPartiallyRefund { get; }

        bool SupportRefund { get; }

        bool SupportVoid { get; }

        RecurringPaymentType RecurringPaymentType { get; }

        PaymentMethodType PaymentMethodType { get; }

        bool SkipPaymentInfo { get; }

        string PaymentMethodDescription { get; }
    }

    public enum RecurringPaymentType
    {
        NotSupported = 0
    }

    public enum PaymentMethodType
    {
        Redirection = 15
    }

    /// <summary>
    /// Errors of a payment operation; the host's result types each hold such a list
    /// </summary>
    public abstract class PaymentResult
    {
        public IList<string> Errors { get; } = new List<string>();

        public void AddError(string error) => Errors.Add(error);
    }

    public class ProcessPaymentRequest
    {
    }

    public class ProcessPaymentResult : PaymentResult
    {
        public PaymentStatus NewPaymentStatus { get; set; } = PaymentStatus.Pending;
    }

    public class PostProcessPaymentRequest
    {
        public Order Order { get; set; }
    }

    public class CapturePaymentRequest
    {
    }

    public class CapturePaymentResult : PaymentResult
    {
    }

    public class RefundPaymentRequest
    {
    }

    public class RefundPaymentResult : PaymentResult
    {
    }

    public class VoidPaymentRequest
    {
    }

    public class VoidPaymentResult : PaymentResult
    {
    }

    public class CancelRecurringPaymentRequest
    {
    }

    public class CancelRecurringPaymentResult : PaymentResult
    {
    }
}
