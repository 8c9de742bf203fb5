namespace PririDor.Model
{
    /// <summary>
    /// One booking of the customer; Edit is the text of the edit link, sent by the server.
    /// </summary>
    public class OrderListMap
    {
        public string ServDetail_ID { get; set; }
        public string Service_ID { get; set; }
        public string Ticket_Number { get; set; }
        public string Subservice_Name { get; set; }
        public string Provider_Name { get; set; }
        public string BookingDate { get; set; }
        public string BookingTime { get; set; }
        public string CustName { get; set; }
        public string CustPhone { get; set; }
        public string CustEmail { get; set; }
        public string CustLandmark { get; set; }
        public string CustAddress { get; set; }
        public string CustCity { get; set; }
        public string CustState { get; set; }
        public string CustPincode { get; set; }
        public string Edit { get; set; }
    }
}
