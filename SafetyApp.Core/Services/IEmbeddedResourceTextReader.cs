namespace SafetyApp.Core.Services
{
    public interface IEmbeddedResourceTextReader
    {
        /// <summary>
        /// Reads the text of the embedded file of that name.
        /// </summary>
        string ReadText(string fileName);
    }
}
