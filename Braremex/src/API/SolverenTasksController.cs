/*
 * Loads, deletes, adds, updates and validates Task records under the Tasks prefix through an
 * injected task service that the controller disposes along with itself. Task here resolves to the
 * imported domain type, so the asynchronous wrapper is written as System.Threading.Tasks.Task.
 */
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Accounting;
using System;
using System.Web.Http;

namespace Braremex.API
{
  [RoutePrefix("Tasks")]
  public class SolverenTasksController : ApiController
  {
    private readonly ITaskService _taskService;

    public SolverenTasksController(ITaskService taskService)
    {
      _taskService = taskService ?? throw new ArgumentNullException(nameof(taskService));
    }

    [HttpGet]
    [Route("LoadById/{id:int=}")]
    public Task Load(int id)
    {
      return _taskService.Load(id);
    }

    /// <summary>
    /// Deletion uses GET with an int-constrained id, so a non-numeric id does not match the route.
    /// </summary>
    [HttpGet]
    [Route("Delete/{id:int=}")]
    public void Delete(int id)
    {
      _taskService.Delete(id);
    }

    [HttpGet]
    [Route("LoadAll")]
    public System.Collections.Generic.List<Task> LoadAll()
    {
      return _taskService.LoadAll();
    }

    [HttpPost]
    [Route("LoadAll")]
    public System.Collections.Generic.List<Task> LoadAll(LoadOptions options)
    {
      return _taskService.LoadAll(options);
    }

    /// <summary>
    /// Add, Update and Validate await the service's task. Web API therefore sends the response only
    /// after that task completes, and a faulted task surfaces as a failed request.
    /// </summary>
    [HttpPost]
    [Route("Add")]
    public async System.Threading.Tasks.Task<Task> Add(Task task)
    {
       return await _taskService.Add(task);
    }

    [HttpPost]
    [Route("Update")]
    public async System.Threading.Tasks.Task<Task> Update(Task task)
    {
      return await _taskService.Update(task);
    }
    
    [HttpPost]
    [Route("Validate")]
    public async System.Threading.Tasks.Task<ValidationResult> Validate(Task task)
    {
      return await _taskService.Validate(task);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        _taskService?.Dispose();
      }

      base.Dispose(disposing);
    }
  }
}
