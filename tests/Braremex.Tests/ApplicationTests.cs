/*
 * Tests the session, connection-string and composition services against databases of a running
 * program that all tests in the "program" collection share through one StartedProgram. Each test
 * builds its own services, so no session state carries between tests. The composition test loads
 * modules in order, then checks that every bound application contract can be located for a given
 * session.
 */
using System;
using System.Linq;
using Braremex.Application;
using Braremex.Application.BusinessObjects;
using Braremex.Application.Common;
using Braremex.Composition;
using Braremex.Domain;
using Braremex.Domain.Common;
using Braremex.Domain.Exceptions;
using Xunit;

namespace Braremex.Tests
{
    /// <summary>The application services on the legacy engine, whose users, groups and companies are rows of the
    /// started program's databases.</summary>
    [Collection("program")]
    public class ApplicationTests
    {
        private readonly StartedProgram _program;

        public ApplicationTests(StartedProgram program) => _program = program;

        /// <summary>
        /// Points at the PSFSYSTEM catalog on the started program's server.
        /// </summary>
        private string SystemConnectionString => $"Data Source={_program.ServerName};Initial Catalog=PSFSYSTEM;User ID=braremex;Password=braremex";

        /// <summary>
        /// Only the password varies between logins. The fixed IP address is the one that later
        /// verification must match.
        /// </summary>
        private static AuthenticationRequest DemoLogin(string password) => new AuthenticationRequest
        {
            Username = "demo", Password = password, Database = "demo", Company = "demo", IpAddress = "127.0.0.1"
        };

        private SessionService NewSessionService() =>
            new SessionService(new ConnectionStringWrapper(SystemConnectionString), new BusinessObject_System());

        [Fact]
        public void SessionService_Login_RefusesAWrongPassword()
        {
            Assert.Throws<InvalidCredentialsException>(() => NewSessionService().Login(DemoLogin("wrong")));
        }

        [Fact]
        public void SessionService_KeepsASessionBoundToItsIpAddressAndExpiry()
        {
            var service = NewSessionService();
            // "Demo1" is the password this test expects to be accepted.
            string token = service.Login(DemoLogin("Demo1"));

            service.VerifySession(token, "127.0.0.1");
            // The user was logged in as "demo" but the session reports "DEMO".
            Assert.Equal("DEMO", service.GetSession(token).UserId);
            // The same token presented from another IP address is refused.
            Assert.Throws<FrameworkException>(() => service.VerifySession(token, "127.0.0.2"));

            // Pushes the expiry one second into the past; afterwards both verifying and fetching
            // the session are expected to fail.
            service.GetSession(token).Expires = DateTime.Now.AddSeconds(-1);
            Assert.Throws<FrameworkException>(() => service.VerifySession(token, "127.0.0.1"));
            Assert.Throws<FrameworkException>(() => service.GetSession(token));
        }

        [Fact]
        public void ConnectionStringService_RefusesAnEmptyServerName()
        {
            var service = new ConnectionStringService(new BusinessObject_System());

            // A whitespace-only name is treated as empty.
            Assert.Throws<EmptyArgumentException>(() => service.CreateConnectionString(" "));
            Assert.Contains("127.0.0.1", service.CreateConnectionString("127.0.0.1"));
        }

        [Fact]
        public void CompositionModule_EveryBoundContractResolvesForASession()
        {
            var resolver = new MELRETIX.DependencyResolver.DependencyResolver();
            resolver.LoadModule(new InitialisationModule());
            // Bound between the two modules so the connection string is available when
            // CompositionModule loads.
            resolver.Bind<IConnectionStringWrapper>().ToConstant(new ConnectionStringWrapper(SystemConnectionString));
            resolver.LoadModule(new CompositionModule());

            var session = new Session { Database = "DEMO", CompanyCode = "DEMO", UserId = "DEMO", Server = _program.ServerName };
            var requestResolver = resolver.Resolve<IRequestResolver>();
            var contracts = resolver.GetBindings().Select(b => b.BoundType).Where(t => t.Namespace.StartsWith("Braremex.Application")).ToList();

            var unresolved = contracts.Where(contract =>
            {
                // A null result or an object of the wrong type counts as unresolved, as does a
                // FrameworkException; any other exception fails the test.
                try { return !contract.IsInstanceOfType(requestResolver.LocateForRequest(contract, null, session)); }
                catch (FrameworkException) { return true; }
            }).ToList();

            // Keeps Assert.Empty from passing merely because no contracts were found.
            Assert.Contains(typeof(Braremex.Application.Common.Accounting.INominalService), contracts);
            Assert.Empty(unresolved);
        }
    }
}
