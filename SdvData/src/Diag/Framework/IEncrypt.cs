namespace Alvovio.Diag.Framework
{
    /// <summary>An object of the report whose values are encrypted with the report's key.</summary>
    public interface IEncrypt
    {
        /// <summary>Decrypts the object's values in place.</summary>
        void Decrypt(UserSdbKey key);
    }
}
