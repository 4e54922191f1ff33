namespace Weldato.Dentrix.Core.Dentrix
{
    /// The user the bridge registers with Dentrix, and the key file that
    /// registration reads.
    internal sealed class DentrixCredentials
    {
        public DentrixCredentials(string userId, string password, string keyFilePath)
        {
            UserId = userId;
            Password = password;
            KeyFilePath = keyFilePath;
        }

        public string UserId { get; }

        public string Password { get; }

        public string KeyFilePath { get; }
    }
}
