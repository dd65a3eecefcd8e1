/*
 * Declares a chained builder that registers controller types, each optionally with a model
 * configuration action; Done returns the T configuration so calls can continue.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using System;


namespace Calrara.Fx.NetCore.WebApp.HostConfiguration
{
  public interface IControllerAdder<T> where T : ICalraraWebAppConfiguration
  {
    T Add<TController>() where TController : ControllerBase;

    /// <summary>
    /// Add controller type with custom customconfiguration
    /// </summary>
    T Add<TController>(Action<ControllerModel> configureControllerAction) where TController : ControllerBase;

    T Done();
  }
}
