namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// A digest of files or bytes as an upper-case hex string.
    /// </summary>
    public interface IHasher
    {
        byte[] GetHashBytesFromFile(string filepath);
        string GetHashString(byte[] data);
        HashData GetHashStringFromFile(string filepath);
    }
}
