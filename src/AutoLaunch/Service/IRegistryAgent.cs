namespace TalviRio.AutoLaunch.Service
{
    /// <summary>
    /// Provide methods to get and set windows registry value for user.
    /// </summary>
    public interface IRegistryAgent
    {
        /// <summary>
        /// Get the value of a sub key for Vantage.
        /// </summary>
        /// <param name="name">Sub key name.</param>
        /// <returns>value of the key.</returns>
        object GetValue(string name);

        /// <summary>
        /// Set the value for a sub key for Vantage.
        /// </summary>
        /// <param name="name">Sub key name.</param>
        /// <param name="value">Sub key value.</param>
        void SetValue(string name, string value);
    }
}
