using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Orders;
using Nop.Services.Catalog;
using Nop.Services.Customers;
using Nop.Services.Orders;
using Nop.Services.Payments;

/// <summary>
/// The host's checkout, as far as the payment method takes part in it
/// </summary>
public class CheckoutController : Controller
{
    private readonly IPaymentMethod _paymentMethod;
    private readonly ICustomerService _customerService;
    private readonly IProductService _productService;
    private readonly IOrderService _orderService;

    public CheckoutController(IPaymentMethod paymentMethod, ICustomerService customerService,
        IProductService productService, IOrderService orderService)
    {
        _paymentMethod = paymentMethod;
        _customerService = customerService;
        _productService = productService;
        _orderService = orderService;
    }

    public IActionResult Index() => View(_paymentMethod);

    [HttpPost]
    public IActionResult Index(string email, string productName, int quantity, decimal orderTotal, string currency)
    {
        var customer = new Customer { Email = email };
        _customerService.InsertCustomer(customer);
        var product = new Product { Name = productName };
        _productService.InsertProduct(product);
        var order = new Order { CustomerId = customer.Id, OrderTotal = orderTotal, CustomerCurrencyCode = currency, CurrencyRate = 1 };
        _orderService.InsertOrder(order);
        _orderService.InsertOrderItem(new OrderItem { OrderId = order.Id, ProductId = product.Id, Quantity = quantity });

        order.PaymentStatus = _paymentMethod.ProcessPayment(new ProcessPaymentRequest()).NewPaymentStatus;
        _paymentMethod.PostProcessPayment(new PostProcessPaymentRequest { Order = order });
        if (Response.StatusCode == StatusCodes.Status302Found)
            return new EmptyResult();

        return Redirect("/checkout/completed");
    }
}
