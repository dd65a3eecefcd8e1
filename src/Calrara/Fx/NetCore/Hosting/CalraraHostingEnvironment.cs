using Calrara.Fx.Models.Hosting;
using Microsoft.Extensions.Hosting;
using System;

namespace Calrara.Fx.NetCore.Hosting
{
    /// <summary>
    /// The host's environment name as a Calrara environment; an unknown name counts as Production.
    /// </summary>
    internal class CalraraHostingEnvironment : ICalraraHostingEnvironment
    {
        public CalraraHostingEnvironment(IHostEnvironment hostEnvironment)
        {
            Environment = Enum.TryParse<CalraraHostingEnvironments>(hostEnvironment.EnvironmentName, true, out var environment)
                ? environment
                : CalraraHostingEnvironments.Production;
        }

        public CalraraHostingEnvironments Environment { get; }
    }
}
