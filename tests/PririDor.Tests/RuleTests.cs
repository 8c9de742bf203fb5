using PririDor.Phone;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xunit;

namespace PririDor.Tests;

/// <summary>The rules and error paths that the jobs rest on.</summary>
public class RuleTests : AppTest
{
    [Fact]
    public void PaymentAndBookingPageAcceptAValidStoredPincodeAsFilled()
    {
        // The stored pincode 600001 should let both pages count the pincode as already filled;
        // BookingPage is pushed directly with service 1 and Tap Repair, skipping the sub-service
        // screen.
        SignedIn("600001");
        ((NavigationPage)Application.Current.MainPage).PushAsync(new BookingPage(new[] { "1", "", "", " Tap Repair" }, "custnewbooking"));
        Tap("Confirm Booking");
        // The server numbers tickets as 1000 plus the bookings so far plus one, so the first
        // booking is PD1001 and the second below is PD1002.
        Assert.Contains("label \"PD1001\"", Shown);
        Tap("home.png");
        OpenPayment("Tap Repair");
        // Cutting out the pincode entry's own line leaves any other mention of Pincode, such as a
        // warning, to fail the check.
        Assert.DoesNotContain("Pincode", Shown.Replace("entry CustPincode (Pincode)", ""));
        Tap("Confirm Booking");
        Assert.Contains("Ticket No : PD1002", Shown);
    }

    [Fact]
    public void PaymentReportsNamePhoneAndPincodeInThatOrder()
    {
        SignedIn();
        OpenPayment("Tap Repair");
        // With no stored pincode, the warning shows as soon as Payment opens.
        Assert.Contains("not a valid Pincode", Shown);
        Type("CustName", "");
        // Each round fixes one field and checks the next message, which pins the order name, then
        // phone, then pincode.
        Tap("Confirm Booking");
        Assert.Contains("UserName required!", Shown);
        Type("CustName", "ann");
        Type("CustPhone", "");
        Tap("Confirm Booking");
        Assert.Contains("Phone Number required!", Shown);
        Type("CustPhone", "900003");
        Tap("Confirm Booking");
        Assert.Contains("Pincode not valid", Shown);
        // Five digits, a letter and seven digits are each flagged as soon as they are typed, while
        // 600001 clears the warning.
        foreach (var wrong in new[] { "12345", "60000a", "6000011" })
        {
            Type("CustPincode", wrong);
            Assert.Contains("not a valid Pincode", Shown);
        }
        Type("CustPincode", "600001");
        Assert.DoesNotContain("not a valid Pincode", Shown);
        Tap("Confirm Booking");
        Assert.Contains("Ticket No : PD1001", Shown);
    }

    [Fact]
    public void SubServiceWithNothingTickedWarnsAndStays()
    {
        SignedIn();
        TapRow("Plumbing");
        Tap("Add To Order");
        // Add To Order with nothing ticked only warns and leaves SubService on top; unticking
        // Others brings the warning back with the total at ₹0.
        Assert.Contains("Check others if your service not listed", Shown);
        Assert.IsType<SubService>(Top);
        Tap("[ ] Others");
        Assert.DoesNotContain("Check others", Shown);
        Tap("[x] Others");
        Assert.Contains("Check others if your service not listed", Shown);
        Assert.Contains("₹0", Shown);
    }

    [Fact]
    public void SignUpLoginAndForgetPasswordRequireTheirFields()
    {
        Start();
        Do("tab 4");
        Tap("button \"Continue\"");
        Tap("[ ]");
        Type("userName", "ann");
        Tap("button \"Sign Up\"");
        // Sign Up, Login and the forget-password screen's Login button each refuse with this same
        // message when fields are left empty.
        Assert.Contains("Proper credentials required!", Shown);
        Tap("Already Have An Account? Login");
        Type("CustomerLogin", "ann");
        Tap("button \"Login\"");
        Assert.Contains("Proper credentials required!", Shown);
        Tap("Forget Password?");
        Tap("button \"Login\"");
        Assert.Contains("Proper credentials required!", Shown);
    }

    [Fact]
    public void FailedRepliesAreShownAndLeavePaymentAndPartnerAsTheyWere()
    {
        SignedIn();
        // No booking exists yet, so custupdatebooking finds no match and answers records 400,
        // which should come up as the failed-booking alert.
        var payment = new Payment(new[] { "99", "", "", " Tap Repair,", null }, "custupdatebooking");
        ((NavigationPage)Application.Current.MainPage).PushAsync(payment);
        Type("CustName", "ann");
        Type("CustPhone", "900003");
        Type("CustPincode", "600001");
        Tap("Confirm Booking");
        Assert.Contains("alert: Sorry: Booking failed, please try again", Shown);
        Do("answer ok");
        // Once the alert is answered, no loading popup is left and Payment is still the current
        // page.
        Assert.Empty(PopupNavigation.PopupStack);
        Assert.Same(payment, ((NavigationPage)Application.Current.MainPage).CurrentPage);
        // The added newline makes the check require the button's line to end right after its name,
        // with no disabled mark, even when that line is drawn last.
        Assert.Contains("button \"Confirm Booking\"\n", Shown + "\n");
        Do("back");
        Tap("Support");
        Tap("Partner [tap]");
        Do("answer s");
        Do($"pick {Find("picker Service").Number} 1");
        // With the server stopped, Register gets a connection error instead of a reply.
        StopServer();
        Tap("button \"Register\"");
        Assert.Contains("alert: Sorry: Connection refused", Shown);
        Do("answer ok");
        Assert.Empty(PopupNavigation.PopupStack);
        Assert.Contains("button \"Register\"", Shown);
        Assert.DoesNotContain("(disabled)", Shown);
        Do("back");
        Do("back");
        // Back on Home, opening Plumbing fails the same way, since it also needs the stopped
        // server.
        TapRow("Plumbing");
        Assert.Contains("alert: Sorry: Connection refused", Shown);
        Do("answer ok");
    }
}
