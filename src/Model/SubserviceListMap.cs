namespace PririDor.Model
{
    /// <summary>
    /// One sub-service of a service, as admin_function.php lists them.
    /// </summary>
    public class SubserviceListMap
    {
        public string Subservice_Name { get; set; }
        public string Subservice_Cost { get; set; }
    }
}
