namespace PririDor.Model
{
    /// <summary>
    /// A service a partner can register for.
    /// </summary>
    public class FavorServiceMap
    {
        public string Service_ID { get; set; }
        public string Service_Name { get; set; }
    }
}
