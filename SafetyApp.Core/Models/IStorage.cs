namespace SafetyApp.Core.Models
{
    /// <summary>
    /// The stored login of the user.
    /// </summary>
    public interface IStorage
    {
        string CompanyID { get; }

        string UserID { get; }

        string Password { get; }
    }
}
