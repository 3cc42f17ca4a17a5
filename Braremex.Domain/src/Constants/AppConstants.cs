/*
 * Gathers application-wide names, limits, patterns and document type code lists in one static
 * class.
 */
namespace Braremex.Domain.Constants {
   public static class AppConstants {
      /// <summary>
      /// The const fields are fixed at compile time and copied into every assembly that reads them,
      /// so changing one requires rebuilding the callers. The static fields below are read at run
      /// time instead.
      /// </summary>
      public const string MainAssemblyName = "Braremex";
      public const string GlobalSettingsName = "Global";
      public const int MelretixAdminUsergroupId = 1;
      public static string AuthenticationCookieName = "MELRETIXSession";
      /// <summary>
      /// Each entry between '|' characters is one wildcard file pattern, such as "*.png".
      /// </summary>
      public static string PermittedFileStoreTypes = "*.html|*.css|*.js|*.json|*.exe|*.xml|*.dll|*.png";
      public static string ModuleConfigFileName = "module.config.xml";
      public static string ModuleContentFolderName = "Content";
      public static string DocumentationPackageName = "Documentation";
      public static string MelretixApplicationName = "WebPortal";
      public static int Magic = 5264198;
      public static int Magic2 = 5530209;
      public static int Magic3 = 6686753;
      public static string NoAccessRole = "NO_ACCESS";
      /// <summary>
      /// No code appears in both lists: there are eleven sales codes and seven purchasing codes.
      /// </summary>
      public static string[] SalesDocumentTypes = new string[] { "ICHG", "IREQ", "ISSU", "QUOT", "SINV", "SORD", "SCRD", "SHIP", "SRTN", "ICRD", "IRTN"};
      public static string[] PurchasingDocumentTypes = new string[] { "GRN", "IDC", "INV", "PORD", "REQ", "PRTN", "PCRD" };
      /// <summary>
      /// This is a verbatim string, so each backslash is a literal registry key separator.
      /// </summary>
      public static string RegistrySubKeyPath = @"SOFTWARE\VelviNex\LormeVan";
      public static string ConsumerHeaderName = "ConsumerKey";
      public static int MaximumPasswordLength = 24;
      public static string HttpMessageRequestSessionKey = "Session";
      public static string LicencePassword = "<licence-password>";
      public static string RegistryPassword = "<registry-password>";
      public static string ModuleNameDescriptorPropertyKey = "ModuleName";
      public static int MaxFilenameLength = 259;
      /// <summary>
      /// Together, these two values name a setting class and a key within it.
      /// </summary>
      public static string CurrencySettingClass = "CURRENCIES";
      public static string HomeCurrencySettingKey = "HOME_CURRENCY";
      public static string ExternalSupplierUF = "Supplier Provides PO Number";
      public static string AmendStatus = "POAMEND";
   }
}
