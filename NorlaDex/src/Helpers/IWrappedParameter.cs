namespace NorlaDex.Helpers
{
    /// <summary>
    /// A command parameter that hands on a value the view cannot bind, such as a password.
    /// </summary>
    public interface IWrappedParameter<T>
    {
        T Value { get; }
    }
}
