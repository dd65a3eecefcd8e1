using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;


namespace Calrara.Fx.NetCore.WebApp.Filters
{
    /// <summary>
    /// Adds the CalraraTokenKey parameter to the Swagger request as header
    /// </summary>
    public class CalraraSwaggerOperationFilter : IOperationFilter
    {
        /// <summary>
        /// Operation filter
        /// </summary>
        /// <param name="operation"></param>
        /// <param name="context"></param>
        public void Apply(OpenApiOperation operation, OperationFilterContext context)
        {
            // The header is optional so that endpoints still work in the UI without a token.
            operation.Parameters.Add(new OpenApiParameter
            {
                Name = "CalraraTokenKey",
                In = ParameterLocation.Header,
                Description = "Calrara Token Key",
                Required = false,
            });
        }
    }
}
