/*
 * Reads tasks through the data context's task query and writes them through the business object.
 * Add, Update and Validate copy a domain task onto a net data item with the base class's
 * PopulateNetDataItemProperties. They then pass it to UpdateData or ValidateData and turn the
 * result back into a domain object. Delete and Update look the item up by id through
 * BusinessObject.Task first. The data context is disposed together with this service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Braremex.Application.Common.Accounting;
using Braremex.Common;
using Braremex.Data.Common;
using Braremex.Domain;
using Braremex.Domain.Exceptions;
using MELRETIXNetObjects;

namespace Braremex.Application.Services
{
    public class TaskService : NetDataItemServiceBase<Domain.Accounting.Task, PSFCI_Task.FieldIndices, IPSFBO_Misc>, ITaskService
    {
        private readonly IMelretixSystemDataContext _dataContext;

        public TaskService(IPSFSession melretixNetSession, IPSFBO_Misc businessObject, IMelretixSystemDataContext dataContext)
            : base(melretixNetSession, businessObject)
        {
            _dataContext = dataContext ?? throw new ArgumentNullException(nameof(dataContext));
        }

        protected override Log Log => Log.CreateFor<TaskService>();

        /// <summary>
        /// Applies the options returned by LoadOptions.ViewOnly(), the same ones Load(int) uses.
        /// </summary>
        public List<Domain.Accounting.Task> LoadAll()
        {
            Log.Debug("Loading all tasks...");

            List<Domain.Accounting.Task> tasks = _dataContext.Tasks.AsQueryable()
                .ApplyLoadOptions(LoadOptions.ViewOnly())
                .ToList();

            Log.Debug($"{tasks.Count} tasks loaded.");

            return tasks;
        }

        public List<Domain.Accounting.Task> LoadAll(LoadOptions options)
        {
            if (options == null) throw new ArgumentNullException(nameof(options));
            // The options are checked against the Task type before any query is built, so a failed
            // check leaves the data context untouched.
            options.ValidateFor<Domain.Accounting.Task>();

            Log.Debug($"Loading all tasks with filter '{options.Filter}' order: '{options.Order}' security: '{options.SecurityFilter}'");

            List<Domain.Accounting.Task> tasks = _dataContext.Tasks.AsQueryable()
                .ApplyLoadOptions(options)
                .ToList();

            Log.Debug($"{tasks.Count} tasks loaded.");

            return tasks;
        }

        public Domain.Accounting.Task Load(int id)
        {
            Log.Debug($"Loading task with ID '{id}'...");

            // SingleOrDefault gives null when no task has this id and throws
            // InvalidOperationException if more than one does.
            Domain.Accounting.Task task = _dataContext.Tasks.AsQueryable().ApplyLoadOptions(LoadOptions.ViewOnly()).SingleOrDefault(x => x.Id == id);

            // A missing id becomes a FrameworkException, so callers never receive null from Load.
            if (task == null)
            {
                string message = $"A task with ID '{id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }

            Log.Debug($"Task with ID '{id}' loaded.");

            return task;
        }


        /// <summary>
        /// Because the method is async, the ArgumentNullException goes into the returned task
        /// instead of being thrown at the call. The business-object work runs on a thread-pool
        /// thread through Task.Run.
        /// </summary>
        public async Task<Domain.Accounting.Task> Add(Domain.Accounting.Task task)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            return await Task.Run(() =>
            {
                Log.Debug("Adding new task");

                PSFCI_Task netTask = new PSFCI_Task();
                PopulateNetDataItemProperties(netTask, task);

                // EnsureBusinessObjectSuccess checks the update result before anything is
                // converted, so the conversion only runs once that check has returned.
                MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.UpdateData(netTask);
                EnsureBusinessObjectSuccess(result);
                // The returned task is built from the net item after UpdateData ran, not from the
                // caller's object.
                return ConvertFromNetDataItem<Domain.Accounting.Task>(netTask);
            });
        }

        public async Task<Domain.Accounting.Task> Update(Domain.Accounting.Task task)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            return await Task.Run(() =>
            {
                Log.Debug("Updating existing task");
                IPSFNetDataItem existingTask = BusinessObject.Task(task.Id);
                // The item must exist and be in the dsLoaded state. Anything else is reported as
                // not found and nothing is changed.
                if (existingTask == null || existingTask.State != DataStates.dsLoaded)
                {
                    string message = $"The task with id '{task.Id}' could not be found.";
                    Log.Debug(message);
                    throw new FrameworkException(message);
                }
                // The loaded item's properties are overwritten with the caller's values and then
                // saved through the same UpdateData call that Add uses.
                PopulateNetDataItemProperties(existingTask, task);

                MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.UpdateData(existingTask);
                EnsureBusinessObjectSuccess(result);
                return ConvertFromNetDataItem<Domain.Accounting.Task>(existingTask);
            });
        }

        /// <summary>
        /// Runs synchronously, unlike Add and Update. The deletion is marked on the loaded item and
        /// then sent through UpdateData.
        /// </summary>
        public void Delete(int id)
        {
            Log.Debug("Deleting task");

            IPSFNetDataItem existingTask = BusinessObject.Task(id);
            if (existingTask == null || existingTask.State != DataStates.dsLoaded)
            {
                string message = $"The task with id'{id}' could not be found.";
                Log.Debug(message);
                throw new FrameworkException(message);
            }
            existingTask.MarkDeleted();
            var result = BusinessObject.UpdateData(existingTask);
            EnsureBusinessObjectSuccess(result);
        }

        public async Task<ValidationResult> Validate(Domain.Accounting.Task task)
        {
            if (task == null) throw new ArgumentNullException(nameof(task));
            return await Task.Run(() =>
            {
                // Uses a new item, as Add does, but calls ValidateData. The status is turned into
                // a ValidationResult and returned rather than checked for success.
                PSFCI_Task netTask = new PSFCI_Task();
                PopulateNetDataItemProperties(netTask, task);
                MELRETIXBusinessObjectBase.StatusUpdateResult result = BusinessObject.ValidateData(netTask);
                return CreateValidationResult(result);
            });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Log.Verbose("Disposing data context");
                // The data context is disposed before the base class disposes its own resources.
                _dataContext?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
