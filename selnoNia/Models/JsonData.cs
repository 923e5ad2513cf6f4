namespace selnoNia.Models
{
    /// <summary>
    /// The data of a JSON answer.
    /// </summary>
    public class JsonData<T>
    {
        public JsonData(T data)
        {
            Data = data;
        }

        public T Data { get; set; }
    }
}
