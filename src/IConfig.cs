namespace IConfig
{
    public interface IConfigInfo
    {
        /// <summary>The value of the setting, or null where none is set.</summary>
        string this[string key] { get; }
    }
}
