namespace BetterPlayerPrefs
{
    /// <summary>
    /// A stored preference.
    /// </summary>
    /// <typeparam name="T">The type of the prefs.</typeparam>
    public class Preference<T>
    {
        /// <summary>
        /// The preference name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The preference value.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// The constructor.
        /// </summary>
        /// <param name="id">The preference name.</param>
        /// <param name="value">The preference value.</param>
        public Preference(string id, T value)
        {
            // Json.NET stores this as {Name, Value}. When read back as Preference<object>,
            // non-primitive values come back as JSON tokens rather than as their own types.
            Name = id;
            Value = value;
        }
    }
}
