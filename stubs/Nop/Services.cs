// Stand-in for the host program (nopCommerce 4.30): the Nop.Services types that the plug-in uses.
// The services keep their data in memory for as long as the program runs.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using Microsoft.AspNetCore.Http;
using Nop.Core;
using Nop.Core.Configuration;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Customers;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Orders;
using Nop.Core.Domain.Payments;

namespace Nop.Data
{
    /// <summary>
    /// Keeps entities of one type in memory
    /// </summary>
    public class MemoryRepository<TEntity> where TEntity : BaseEntity
    {
        private readonly ConcurrentDictionary<int, TEntity> _entities = new ConcurrentDictionary<int, TEntity>();
        private int _lastId;

        public virtual IEnumerable<TEntity> Table => _entities.Values;

        public virtual TEntity GetById(int id)
        {
            return _entities.TryGetValue(id, out var entity) ? entity : null;
        }

        public virtual void Insert(TEntity entity)
        {
            entity.Id = Interlocked.Increment(ref _lastId);
            _entities[entity.Id] = entity;
        }
    }
}

namespace Nop.Services.Configuration
{
    public interface ISettingService
    {
        T LoadSetting<T>() where T : ISettings, new();

        void SaveSetting<T>(T settings) where T : ISettings, new();

        void DeleteSetting<T>() where T : ISettings, new();

        bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new();
    }

    /// <summary>
    /// Keeps each property of a settings class under the key "classname.propertyname", as the host does
    /// </summary>
    public class SettingService : ISettingService
    {
        private readonly ConcurrentDictionary<string, string> _settings = new ConcurrentDictionary<string, string>();

        private static string GetSettingKey<T>(string propertyName)
        {
            return $"{typeof(T).Name}.{propertyName}".ToLowerInvariant();
        }

        public virtual T LoadSetting<T>() where T : ISettings, new()
        {
            var settings = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                if (_settings.TryGetValue(GetSettingKey<T>(property.Name), out var value))
                    property.SetValue(settings, TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(value));
            }

            return settings;
        }

        public virtual void SaveSetting<T>(T settings) where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties())
            {
                _settings[GetSettingKey<T>(property.Name)] =
                    TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(property.GetValue(settings));
            }
        }

        public virtual void DeleteSetting<T>() where T : ISettings, new()
        {
            foreach (var property in typeof(T).GetProperties())
                _settings.TryRemove(GetSettingKey<T>(property.Name), out _);
        }

        public virtual bool SettingExists<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector) where T : ISettings, new()
        {
            return _settings.ContainsKey(GetSettingKey<T>(((MemberExpression)keySelector.Body).Member.Name));
        }
    }
}

namespace Nop.Services.Localization
{
    public interface ILocalizationService
    {
        string GetResource(string resourceKey);

        void AddPluginLocaleResource(IDictionary<string, string> resources);

        void DeletePluginLocaleResources(string resourceNamePrefix);
    }

    /// <summary>
    /// Keeps the locale resources of one language; names are compared ignoring case, as the host does
    /// </summary>
    public class LocalizationService : ILocalizationService
    {
        private readonly ConcurrentDictionary<string, string> _resources =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Gets the resource value, or the key itself when there is no such resource
        /// </summary>
        public virtual string GetResource(string resourceKey)
        {
            return _resources.TryGetValue(resourceKey, out var value) ? value : resourceKey;
        }

        public virtual void AddPluginLocaleResource(IDictionary<string, string> resources)
        {
            foreach (var resource in resources)
                _resources[resource.Key] = resource.Value;
        }

        public virtual void DeletePluginLocaleResources(string resourceNamePrefix)
        {
            foreach (var key in _resources.Keys.Where(key => key.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase)))
                _resources.TryRemove(key, out _);
        }
    }
}

namespace Nop.Services.Logging
{
    public interface ILogger
    {
        Log InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "");

        IList<Log> GetAllLogs();
    }

    /// <summary>
    /// Keeps the log in memory and also writes each entry to the console
    /// </summary>
    public class DefaultLogger : ILogger
    {
        private readonly ConcurrentQueue<Log> _logs = new ConcurrentQueue<Log>();

        public virtual Log InsertLog(LogLevel logLevel, string shortMessage, string fullMessage = "")
        {
            var log = new Log { LogLevel = logLevel, ShortMessage = shortMessage, FullMessage = fullMessage };
            _logs.Enqueue(log);
            Console.WriteLine($"{logLevel}: {shortMessage}{Environment.NewLine}{fullMessage}");

            return log;
        }

        public virtual IList<Log> GetAllLogs()
        {
            return _logs.ToList();
        }
    }

    public static class LoggingExtensions
    {
        public static void Error(this ILogger logger, string message, Exception exception = null)
        {
            logger.InsertLog(LogLevel.Error, message, exception?.ToString() ?? string.Empty);
        }
    }
}

namespace Nop.Services.Catalog
{
    public interface IProductService
    {
        Product GetProductById(int productId);

        void InsertProduct(Product product);
    }

    public class ProductService : IProductService
    {
        private readonly Nop.Data.MemoryRepository<Product> _productRepository = new Nop.Data.MemoryRepository<Product>();

        public virtual Product GetProductById(int productId) => _productRepository.GetById(productId);

        public virtual void InsertProduct(Product product) => _productRepository.Insert(product);
    }
}

namespace Nop.Services.Customers
{
    public interface ICustomerService
    {
        Customer GetCustomerById(int customerId);

        void InsertCustomer(Customer customer);
    }

    public class CustomerService : ICustomerService
    {
        private readonly Nop.Data.MemoryRepository<Customer> _customerRepository = new Nop.Data.MemoryRepository<Customer>();

        public virtual Customer GetCustomerById(int customerId) => _customerRepository.GetById(customerId);

        public virtual void InsertCustomer(Customer customer) => _customerRepository.Insert(customer);
    }
}

namespace Nop.Services.Orders
{
    public interface IOrderService
    {
        Order GetOrderById(int orderId);

        IList<OrderItem> GetOrderItems(int orderId);

        void InsertOrder(Order order);

        void InsertOrderItem(OrderItem orderItem);
    }

    public class OrderService : IOrderService
    {
        private readonly Nop.Data.MemoryRepository<Order> _orderRepository = new Nop.Data.MemoryRepository<Order>();
        private readonly Nop.Data.MemoryRepository<OrderItem> _orderItemRepository = new Nop.Data.MemoryRepository<OrderItem>();

        public virtual Order GetOrderById(int orderId) => _orderRepository.GetById(orderId);

        public virtual IList<OrderItem> GetOrderItems(int orderId) =>
            _orderItemRepository.Table.Where(orderItem => orderItem.OrderId == orderId).ToList();

        public virtual void InsertOrder(Order order) => _orderRepository.Insert(order);

        public virtual void InsertOrderItem(OrderItem orderItem) => _orderItemRepository.Insert(orderItem);
    }

    public interface IOrderProcessingService
    {
        bool CanMarkOrderAsPaid(Order order);

        void MarkOrderAsPaid(Order order);
    }

    public class OrderProcessingService : IOrderProcessingService
    {
        public virtual bool CanMarkOrderAsPaid(Order order) => order.PaymentStatus != PaymentStatus.Paid;

        public virtual void MarkOrderAsPaid(Order order) => order.PaymentStatus = PaymentStatus.Paid;
    }
}

namespace Nop.Services.Messages
{
    public enum NotifyType
    {
        Error,
        Warning
    }

    public class NotifyData
    {
        public NotifyType Type { get; set; }

        public string Message { get; set; }
    }

    public interface INotificationService
    {
        void ErrorNotification(string message);

        void WarningNotification(string message);
    }

    /// <summary>
    /// Keeps the notifications of the current request in HttpContext.Items["nop.notifications"] for the layout to show
    /// </summary>
    public class NotificationService : INotificationService
    {
        private readonly IHttpContextAccessor _httpContextAccessor;

        public NotificationService(IHttpContextAccessor httpContextAccessor)
        {
            _httpContextAccessor = httpContextAccessor;
        }

        protected virtual void AddNotification(NotifyType type, string message)
        {
            var items = _httpContextAccessor.HttpContext.Items;
            var notifications = items["nop.notifications"] as IList<NotifyData> ?? new List<NotifyData>();
            notifications.Add(new NotifyData { Type = type, Message = message });
            items["nop.notifications"] = notifications;
        }

        public virtual void ErrorNotification(string message) => AddNotification(NotifyType.Error, message);

        public virtual void WarningNotification(string message) => AddNotification(NotifyType.Warning, message);
    }
}

namespace Nop.Services.Plugins
{
    public interface IPlugin
    {
        string GetConfigurationPageUrl();

        void Install();

        void Uninstall();
    }

    public abstract class BasePlugin : IPlugin
    {
        public virtual string GetConfigurationPageUrl() => null;

        public virtual void Install()
        {
        }

        public virtual void Uninstall()
        {
        }
    }
}
