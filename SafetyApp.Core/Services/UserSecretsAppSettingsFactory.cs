/*
 * Loads app settings through the embedded-resource factory from a resource named secrets.json.
 */
namespace SafetyApp.Core.Services
{
  public class UserSecretsAppSettingsFactory : EmbeddedAppSettingsFactory
  {
    public UserSecretsAppSettingsFactory(IEmbeddedResourceTextReader streamReader) : base(streamReader, "secrets.json")
    {}
  }
}
