/*
 * Checks the dependency resolver two ways. In the first test, a binding comes from a module in
 * this test assembly, is then replaced, and is resolved with arguments given at resolve time. In
 * the second, a binding is made after Web API setup, and JSON deserialisation must still honour
 * it.
 */
using System.Web.Http;
using MELRETIX.DependencyResolver.Interfaces;
using MELRETIX.DependencyResolver.Models;
using MELRETIX.DependencyResolver.WebApi;
using Newtonsoft.Json;
using Xunit;

namespace Braremex.Tests
{
    public class DependencyResolverTests
    {
        [Fact]
        public void PluginModuleBindings_RebindAndResolveTimeArguments_ReachNestedClasses()
        {
            var resolver = new global::MELRETIX.DependencyResolver.DependencyResolver();
            var settings = new Settings();
            // This is a constant binding, so every resolve of Settings hands back this one
            // instance, as the Same asserts expect.
            resolver.Bind<Settings>().ToConstant(settings);

            // As DependencyResolverActivator loads a plug-in's composition dll.
            resolver.LoadModule(typeof(PluginModule).Assembly.Location);
            // Replaces the module's PlainGreeting. SessionGreeting needs a Session and a string
            // that no binding supplies, so both must come from the arguments built below.
            resolver.Rebind<IGreeting>().To<SessionGreeting>();

            // As RequestResolver passes the session values for one request.
            var arguments = new IConstructorArgument[]
            {
                new ConstructorArgument(typeof(Session), new Session { User = "ann" }),
                new ConstructorArgument("connectionString", typeof(string), "Catalog=X"),
                new ConstructorArgument(typeof(Connection), () => new Connection())
            };
            // The generic and the Type-based Resolve get the same arguments. Session is matched by
            // type, the string by its parameter name, and Connection by a factory.
            var first = resolver.Resolve<Controller>(arguments);
            var second = (Controller)resolver.Resolve(typeof(Controller), arguments);

            // The greeting joins the session's user and the connection string with an @.
            Assert.Equal("ann@Catalog=X", first.Greeting.Text);
            Assert.Same(settings, first.Settings);
            Assert.Same(first.Settings, second.Settings);
            // Greeting and Connection are built anew on each resolve, the factory running once per
            // call, while Settings stays shared.
            Assert.NotSame(first.Greeting, second.Greeting);
            Assert.NotSame(first.Connection, second.Connection);
        }

        [Fact]
        public void ConfigureWebApi_BoundInterfaceInJsonBody_IsCreatedByTheContainer()
        {
            var resolver = new global::MELRETIX.DependencyResolver.DependencyResolver();
            var configuration = new HttpConfiguration();
            resolver.ConfigureWebApi(configuration);
            // Bound after ConfigureWebApi, so the converter comes from OnBindingAdded.
            resolver.Bind<IGreeting>().To<PlainGreeting>();

            // The formatter's serializer settings carry the converter. So the interface named as
            // the target type becomes the bound PlainGreeting, with Text filled from the body.
            var greeting = JsonConvert.DeserializeObject<IGreeting>("{\"Text\":\"hi\"}",
                configuration.Formatters.JsonFormatter.SerializerSettings);

            Assert.IsType<PlainGreeting>(greeting);
            Assert.Equal("hi", greeting.Text);
        }

        /// <summary>
        /// The module type in the assembly whose path is handed to LoadModule. Its binding is the
        /// one that Rebind then replaces.
        /// </summary>
        public class PluginModule : DependencyResolverModule
        {
            public override void RegisterServices(IDependencyResolver dependencyResolver)
            {
                dependencyResolver.Bind<IGreeting>().To<PlainGreeting>();
            }
        }

        public interface IGreeting
        {
            string Text { get; }
        }

        public class PlainGreeting : IGreeting
        {
            public string Text { get; set; }
        }

        public class SessionGreeting : IGreeting
        {
            public SessionGreeting(Session session, string connectionString)
            {
                Text = session.User + "@" + connectionString;
            }

            public string Text { get; }
        }

        public class Session
        {
            public string User { get; set; }
        }

        public class Settings
        {
        }

        public class Connection
        {
        }

        /// <summary>
        /// Each parameter comes from a different source: the rebound greeting, the constant
        /// Settings and the factory-made Connection.
        /// </summary>
        public class Controller
        {
            public Controller(IGreeting greeting, Settings settings, Connection connection)
            {
                Greeting = greeting;
                Settings = settings;
                Connection = connection;
            }

            public IGreeting Greeting { get; }
            public Settings Settings { get; }
            public Connection Connection { get; }
        }
    }
}
