namespace Models.Swagger
{
    /// <summary>
    /// A request body that wraps a single value.
    /// </summary>
    public class SubscriptionChange<T>
    {
        public T Data { get; set; }
    }
}
