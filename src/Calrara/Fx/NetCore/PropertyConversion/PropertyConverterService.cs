using System;
using System.Collections.Generic;
using Calrara.Fx.Models.Properties;
using Microsoft.Extensions.Logging;

namespace Calrara.Fx.NetCore.PropertyConversion
{
    /// <summary>
    /// Default property converter service; the converters are fetched only when needed.
    /// </summary>
    public class PropertyConverterService : IPropertyConverterService
    {
        private readonly ILogger<PropertyConverterService> _logger;
        private readonly Func<IList<IPropertyConverter>> _getConverters;

        /// <summary>
        /// Creates the service.
        /// </summary>
        public PropertyConverterService(ILogger<PropertyConverterService> logger, Func<IList<IPropertyConverter>> getConverters)
        {
            _logger = logger;
            _getConverters = getConverters;
        }
    }
}
