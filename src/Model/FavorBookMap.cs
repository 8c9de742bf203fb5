namespace PririDor.Model
{
    /// <summary>
    /// A service with its card image and colour, as Home and Favourite show it.
    /// </summary>
    public class FavorBookMap
    {
        public string Service_ID { get; set; }
        public string Service_Name { get; set; }
        public string Service_Image { get; set; }
        public string Service_Color { get; set; }
    }
}
