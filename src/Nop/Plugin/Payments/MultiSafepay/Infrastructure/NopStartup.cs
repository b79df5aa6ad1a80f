using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using System.Text.Json;

namespace Nop.Plugin.Payments.MultiSafepay.Infrastructure
{
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Order of this startup configuration implementation
        /// </summary>
        public int Order => 101;

        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //Add an HTTP client to call the Galririx API
            services.AddHttpClient("apiAuth", c =>
            {
                // Relative request URIs such as "Authentication" resolve against this base; the
                // trailing slash is needed so that "api/" is kept in the path.
                c.BaseAddress = new Uri("https://galririx.obvolix.example/api/");
                c.DefaultRequestHeaders.Add("Accept", "application/json");
            });

            //Add a singleton JSON serializer
            services.AddSingleton(new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });
        }
    }
}
