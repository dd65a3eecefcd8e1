/*
 * Anonymous GET api/readiness returns the host's machine name, so any successful reply shows that
 * the process is serving and which host answered.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using System.Threading.Tasks;

namespace Calrara.Fx.NetCore.WebApp.Controllers
{
    public class CalraraReadinessController : ControllerBase
    {
        [HttpGet]
        [Route("api/readiness")]
        [AllowAnonymous]
        public async ValueTask<string> Ready()
        {
            return await System.Threading.Tasks.Task.FromResult(Environment.MachineName);
        }
    }
}
