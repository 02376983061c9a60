namespace Ixtelin.WelmeVia
{
    /// <summary>
    /// A file's digest as an upper-case hex string.
    /// </summary>
    public interface IHasher
    {
        HashData GetHashStringFromFile(string filepath);
    }
}
