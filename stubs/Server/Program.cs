// Stand-in for the app's PHP back end (functionAPI/ at Constants.RestUrl and siteadmin/production/
// at Constants.AdminUrl), which can't be had here. It keeps customers, bookings and partners in
// memory while it runs, reads the catalogue of services from catalogue.json beside it, saves
// uploaded photos to its uploads folder, and writes the mails it would send to its console.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Text.Json;
using Microsoft.AspNetCore.Http;

namespace PririDor.Server;

public record Subservice(string Subservice_Name, string Subservice_Cost);

public record Service(string Service_ID, string Service_Name, string Service_Image, string Service_Color, List<Subservice> Subservices);

public static class Program
{
    static readonly JsonSerializerOptions Json = new();

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var services = JsonSerializer.Deserialize<List<Service>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "catalogue.json")));
        var uploads = Path.Combine(AppContext.BaseDirectory, "uploads");
        var customers = new List<Dictionary<string, string>>();
        var bookings = new List<Dictionary<string, string>>();
        var partners = new List<Dictionary<string, string>>();
        var gate = new object();

        IResult Reply(object value) => Results.Json(value, Json);
        object Card(Service s) => new { s.Service_ID, s.Service_Name, s.Service_Image, s.Service_Color };
        Dictionary<string, string> Fields(IFormCollection form, params string[] keys) => keys.ToDictionary(k => k, k => form[k].ToString());
        Dictionary<string, string> Customer(string id) => customers.FirstOrDefault(c => c["Cust_ID"] == id);

        IResult Post(IFormCollection form)
        {
            switch (form["Action"].ToString())
            {
                case "signupuser":
                {
                    var clash = new Dictionary<string, string>();
                    if (customers.Any(c => string.Equals(c["Cust_Name"], form["CustName"], StringComparison.OrdinalIgnoreCase))) clash["nameerror"] = "400";
                    if (customers.Any(c => c["Cust_Phone"] == form["CustPhone"])) clash["phoneerror"] = "401";
                    if (!string.IsNullOrEmpty(form["CustEmail"]) && customers.Any(c => string.Equals(c["Cust_Email"], form["CustEmail"], StringComparison.OrdinalIgnoreCase))) clash["mailerror"] = "402";
                    if (clash.Count > 0)
                        return Reply(new { records = clash.Prepend(new("state", "yes")).ToDictionary() });
                    var customer = new Dictionary<string, string> { ["Cust_ID"] = (customers.Count + 1).ToString() };
                    foreach (var key in new[] { "Name", "Phone", "AlterPhone", "Address", "Email", "Password", "City", "State", "Pincode" })
                        customer["Cust_" + key] = form["Cust" + key].ToString();
                    customers.Add(customer);
                    return Reply(new { status = "OK", records = new { state = "no", Cust_Name = customer["Cust_Name"], Cust_Phone = customer["Cust_Phone"], Cust_Email = customer["Cust_Email"], Cust_Password = customer["Cust_Password"] } });
                }
                case "loginuser":
                {
                    var customer = customers.FirstOrDefault(c => c["Cust_Name"] == form["CustLogin"] && c["Cust_Password"] == form["CustPassword"]);
                    if (customer == null)
                        return Reply(new { status = "ERROR", records = "400" });
                    return Reply(new { status = "OK", records = customer.Where(f => f.Key != "Cust_Password").ToDictionary() });
                }
                case "custnewbooking":
                {
                    var booking = Fields(form, "Service_ID", "Subservice_Name", "BookingDate", "BookingTime", "CustName", "CustPhone", "CustEmail", "CustLandmark", "CustAddress", "CustCity", "CustState", "CustPincode");
                    booking["ServDetail_ID"] = (bookings.Count + 1).ToString();
                    booking["Ticket_Number"] = "PD" + (1000 + bookings.Count + 1);
                    booking["Cust_ID"] = form["Cust_ID"].ToString();
                    booking["TotalCost"] = form["TotalCost"].ToString();
                    bookings.Add(booking);
                    return Reply(new { records = "500", ticketno = booking["Ticket_Number"] });
                }
                case "custupdatebooking":
                {
                    var booking = bookings.FirstOrDefault(b => b["ServDetail_ID"] == form["Service_ID"]);
                    if (booking == null)
                        return Reply(new { records = "400" });
                    foreach (var field in Fields(form, "BookingDate", "BookingTime", "CustName", "CustPhone", "CustEmail", "CustLandmark", "CustAddress", "CustCity", "CustState", "CustPincode"))
                        booking[field.Key] = field.Value;
                    return Reply(new { records = "500", ticketno = booking["Ticket_Number"] });
                }
                case "bookinglist":
                    return Reply(bookings.Where(b => b["Cust_ID"] == form["CustID"]).Select(b => new Dictionary<string, string>(b.Where(f => f.Key != "Cust_ID" && f.Key != "TotalCost"))
                    {
                        ["Provider_Name"] = partners.LastOrDefault(p => p["Service_ID"] == b["Service_ID"])?["CustName"] ?? "",
                        ["Edit"] = "Edit"
                    }));
                case "updateuserinfo":
                {
                    var customer = Customer(form["Cust_ID"]);
                    if (customer == null)
                        return Reply(new { records = new { success = "400" } });
                    foreach (var key in new[] { "AlterPhone", "Address", "City", "State", "Pincode" })
                        customer["Cust_" + key] = form["Cust" + key].ToString();
                    if (!string.IsNullOrEmpty(form["CustPassword"]))
                        customer["Cust_Password"] = form["CustPassword"].ToString();
                    return Reply(new { records = new { success = "500", CustAlterPhone = customer["Cust_AlterPhone"], CustAddress = customer["Cust_Address"], CustCity = customer["Cust_City"], CustState = customer["Cust_State"], CustPincode = customer["Cust_Pincode"] } });
                }
                case "custaspartner":
                    partners.Add(Fields(form, "Cust_ID", "CustName", "Provider_Company", "CustPhone", "Service_ID", "CustAddress", "CustEmail", "CustPincode"));
                    return Reply(new { records = "500" });
            }
            return Results.NotFound();
        }

        IResult Get(IQueryCollection query)
        {
            switch (query["type"].ToString())
            {
                case "getservicelist":
                    return Reply(services.Select(Card));
                case "getpartnerservicelist":
                    return Reply(services.Select(s => new { s.Service_ID, s.Service_Name }));
                case "getfavservbybook":
                    var booked = bookings.Where(b => b["Cust_ID"] == query["CustID"]).Select(b => b["Service_ID"]).ToHashSet();
                    return Reply(services.Where(s => booked.Contains(s.Service_ID)).Select(Card));
            }
            return Results.NotFound();
        }

        app.MapPost("/functionAPI/index.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (gate) return Post(form);
        });
        app.MapGet("/functionAPI/index.php", (HttpRequest request) => { lock (gate) return Get(request.Query); });
        app.MapPost("/functionAPI/forgetpassword.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            lock (gate)
            {
                var customer = customers.FirstOrDefault(c => form["Action"] == "forgetpassword" && c["Cust_Name"] == form["CustLogin"]);
                if (customer == null)
                    return Reply(new { records = "401" });
                customer["Cust_Password"] = Convert.ToHexString(Guid.NewGuid().ToByteArray())[..8].ToLowerInvariant();
                Console.WriteLine($"mail to {customer["Cust_Email"]}: your new password is {customer["Cust_Password"]}");
                return Reply(new { records = "400" });
            }
        });
        app.MapPost("/functionAPI/mediaUpload.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            var file = form.Files["fileUpload"];
            if (file == null)
                return Results.BadRequest();
            Directory.CreateDirectory(uploads);
            var name = form["userid"] + "-" + Path.GetFileName(file.FileName);
            using (var saved = File.Create(Path.Combine(uploads, name)))
                await file.CopyToAsync(saved);
            return Reply($"{request.Scheme}://{request.Host}/functionAPI/uploads/{Uri.EscapeDataString(name)}");
        });
        app.MapGet("/functionAPI/uploads/{name}", (string name) =>
        {
            var path = Path.Combine(uploads, Path.GetFileName(name));
            return File.Exists(path) ? Results.File(path, "image/jpeg") : Results.NotFound();
        });
        app.MapPost("/siteadmin/production/admin_function.php", async (HttpRequest request) =>
        {
            var form = await request.ReadFormAsync();
            if (form["type"] != "getsubservicelist" || form["action"] != "getnormal")
                return Results.NotFound();
            return Reply(services.FirstOrDefault(s => s.Service_ID == form["servid"])?.Subservices ?? new List<Subservice>());
        });
        return app;
    }
}
