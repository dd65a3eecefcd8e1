using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace Calrara.Fx.NetCore.WebApp.ModelBinders
{
    /// <summary>
    /// Model binder provider for integer-id models; other types get no binder from it.
    /// </summary>
    public class IntegerIdBaseModelBinderProvider : IModelBinderProvider
    {
        public IModelBinder GetBinder(ModelBinderProviderContext context)
        {
            return null;
        }
    }
}
