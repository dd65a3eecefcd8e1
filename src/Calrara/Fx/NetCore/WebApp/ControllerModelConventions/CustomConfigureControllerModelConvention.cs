using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Calrara.Fx.NetCore.WebApp.ControllerModelConventions
{
  /// <summary>
  /// Class for making it easier to customize controllers based on the needs of the current application
  /// The configureAction for a controller will be applied when the class is initalizes and configures all controllers
  /// </summary>
  internal class CustomConfigureControllerModelConvention : IControllerModelConvention
  {
    /// <summary>
    /// Static, so every instance of the convention shares the same registrations. Dictionary is not
    /// thread-safe, so registrations should happen during startup, before MVC builds its controller
    /// models.
    /// </summary>
    private static Dictionary<TypeInfo, Action<ControllerModel>> ConfigurationActions = new Dictionary<TypeInfo, Action<ControllerModel>>();

    /// <summary>
    /// Applying the convention to a found ControllerModel, this will apply the extra configureAction to the existing controller in ASP.NET
    /// </summary>
    /// <param name="controller">The current controller model being applied to</param>
    public void Apply(ControllerModel controller)
    {
      // Matches on the exact controller type. An action registered for a base class or an open
      // generic type is not applied to derived or constructed controllers.
      if (ConfigurationActions.ContainsKey(controller.ControllerType))
      {
        ConfigurationActions[controller.ControllerType].Invoke(controller);
      }
    }

    /// <summary>
    ///	Use the hook to register a controller configure action on a given controller
    /// </summary>
    /// <param name="controllerConfigurationAction">
    /// An action that should be applied to a controller when bootstrap the Calrara.Fx framework.
    /// This action will be applied when the system initializes
    /// </param>
    internal static void AddConfigAction<TController>(Action<ControllerModel> controllerConfigurationAction) where TController : ControllerBase
    {
      // A null action is ignored silently and leaves any earlier registration in place.
      if (controllerConfigurationAction.IsNotNull())
      {
        var controllerType = typeof(TController).GetTypeInfo();

        // if it already exists we'll override it
        if (!ConfigurationActions.ContainsKey(controllerType))
        {
          // Only one action is kept per controller type, and a later registration replaces the
          // earlier one.
          ConfigurationActions.Add(controllerType, controllerConfigurationAction);
        }
        else
        {
          ConfigurationActions[controllerType] = controllerConfigurationAction;
        }
      }
    }
  }
}
