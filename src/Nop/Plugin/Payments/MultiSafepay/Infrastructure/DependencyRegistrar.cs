/*
 * Registers ApiService with Autofac under its own type, so the payment processor can receive it
 * through its constructor. The registrar reports order 1.
 */
using Autofac;
using Nop.Core.Configuration;
using Nop.Core.Infrastructure;
using Nop.Core.Infrastructure.DependencyManagement;
using Nop.Plugin.Payments.MultiSafepay.Services;

namespace Nop.Plugin.Payments.MultiSafepay.Infrastructure
{
    public class DependencyRegistrar : IDependencyRegistrar
    {
        public virtual void Register(ContainerBuilder builder, ITypeFinder typeFinder, NopConfig config)
        {
            builder.RegisterType<ApiService>().AsSelf();
        }

        public int Order => 1;
    }
}
