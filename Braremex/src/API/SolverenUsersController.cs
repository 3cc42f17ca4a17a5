/*
 * Exposes user lookups under System/Users by forwarding each call to the user service. Lists come
 * either as full users or as generic headers, each with a GET for everything and a POST that
 * applies load options. Single users load by numeric id or by code, and search returns headers.
 * The service is disposed with the controller.
 */
using System;
using System.Collections.Generic;
using System.Web.Http;
using Braremex.Application.Common.Accounting;
using Braremex.Domain;
using Braremex.Domain.Headers;
using Braremex.Domain.Requests;

namespace Braremex.API
{
    [RoutePrefix("System/Users")]
    public class SolverenUsersController : ApiController
    {
        private readonly IUserService _userService;

        public SolverenUsersController(IUserService userService)
        {
            _userService = userService ?? throw new ArgumentNullException(nameof(userService));
        }

        [HttpGet]
        [Route("LoadAll")]
        public List<User> LoadAll()
        {
            return _userService.LoadAll();
        }

        [HttpPost]
        [Route("LoadAll")]
        public List<User> LoadAll(LoadOptions options)
        {
            return _userService.LoadAll(options);
        }

        [HttpGet]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders()
        {
            return _userService.LoadHeaders();
        }

        [HttpPost]
        [Route("LoadHeaders")]
        public List<GenericHeader> LoadHeaders(LoadOptions options)
        {
            return _userService.LoadHeaders(options);
        }

        /// <summary>
        /// Load(int) and Load(string) sit on separate routes, LoadById and LoadByCode, so a code
        /// made only of digits still reaches the code lookup.
        /// </summary>
        [HttpGet]
        [Route("LoadById/{id:int=}")]
        public User Load(int id)
        {
            return _userService.Load(id);
        }

        [HttpGet]
        [Route("LoadByCode/{code=}")]
        public User Load(string code)
        {
            return _userService.Load(code);
        }

        /// <summary>
        /// Search takes its criteria from the POST body and returns headers rather than full users.
        /// </summary>
        [HttpPost]
        [Route("Search")]
        public List<GenericHeader> Search(SearchRequest request)
        {
            return _userService.Search(request);
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the controller also disposes the user service.
            if (disposing) _userService?.Dispose();
            base.Dispose(disposing);
        }
    }
}
