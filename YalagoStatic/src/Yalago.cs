/*
 * Plain data classes, with only get/set auto-properties and no logic, model hotel search,
 * availability-check, booking and cancellation results. A SearchRS holds Hotelresult entries, each
 * carrying Establishment records. CheckRS pairs one Establishment with Infoitem notes. Application
 * and Bookings describe booking records, and Applications groups cancellation terms by room name.
 * Establishment takes its descriptive fields from types in the YalagoStatic namespace, so both
 * files build one object graph. Fields typed object or object[] accept any value and give it no
 * typed shape.
 */
using System;
using System.Collections.Generic;

public class SearchRS
{
    public Hotelresult[] HotelResults { get; set; }
}
public class Hotelresult
{
    public Establishment[] Establishments { get; set; }
    public object[] Messages { get; set; }
    /// <summary>
    /// searchId and expiresOn sit beside the Establishments array rather than on each
    /// Establishment, so one id and one expiry time cover every establishment in this Hotelresult.
    /// </summary>
    public string searchId { get; set; }
    public DateTime expiresOn { get; set; }
}

public class Establishment
{
    public int EstablishmentId { get; set; }
    public Room[] Rooms { get; set; }
    public Establishmentinfo EstablishmentInfo { get; set; }
    public string Name { get; set; }
    public string Title { get; set; }
    public int AcommodationTypeId { get; set; }
    public int Rating { get; set; }
    public int RatingTypeId { get; set; }
    public string Address { get; set; }
    public string PostalCode { get; set; }
    public string PhoneNumber { get; set; }
    public string FaxNumber { get; set; }
    public string Email { get; set; }
    /// <summary>
    /// Longitude and Latitude are float, which holds about seven significant digits, so a
    /// coordinate such as 2.1734035 keeps only about six decimal places.
    /// </summary>
    public float Longitude { get; set; }
    public float Latitude { get; set; }
    public int GeocodeAccuracy { get; set; }
    public int LocationId { get; set; }
    /// <summary>
    /// Description, Summary, Image and Facility are qualified with YalagoStatic because this file
    /// declares its classes in the global namespace and has no using for that namespace.
    /// </summary>
    public YalagoStatic.Description Description { get; set; }
    public YalagoStatic.Summary Summary { get; set; }
    public YalagoStatic.Image[] Images { get; set; }
    public object[] RoomTypes { get; set; }
    public YalagoStatic.Facility[] Facilities { get; set; }
}
public class Netcost
{
    public float Amount { get; set; }
    public string Currency { get; set; }
}
public class Cancellationpolicy
{
    public Cancellationcharge[] CancellationCharges { get; set; }
    public DateTime afterDate { get; set; }
    public string roomId { get; set; }
    public DateTime permittedDate { get; set; }
    public string feeType { get; set; }
    public string description { get; set; }
}

public class Cancellationcharge
{
    public Charge Charge { get; set; }
    public DateTime ExpiryDate { get; set; }
    public DateTime ExpiryDateUTC { get; set; }
}

public class Charge
{
    public float Amount { get; set; }
    public string Currency { get; set; }
    public Taxbreakdown TaxBreakDown { get; set; }
    /// <summary>
    /// Charges has type Charge, so charges can nest to any depth, and a null Charges ends the
    /// chain; ExpiryDate and ExpiryDateUTC are strings here, unlike the DateTime fields of
    /// Cancellationcharge and CancellationCharges.
    /// </summary>
    public Charge Charges { get; set; }
    public string ExpiryDate { get; set; }
    public string ExpiryDateUTC { get; set; }
}
public class Taxbreakdown
{
    public float Amount { get; set; }
    public float Vat { get; set; }
}
public class CheckRS
{
    public Establishment Establishment { get; set; }
    public Infoitem[] InfoItems { get; set; }
}

public class Boardbasis
{
    public object[] Inclusions { get; set; }
    public object[] Exclusions { get; set; }
    public int SupplierBoardTypeId { get; set; }
}

public class Infoitem
{
    public string Title { get; set; }
    public string Description { get; set; }
}
public class GrossCost
{
    /// <summary>
    /// GrossCost and NetCost hold double amounts while Netcost and Netcost1 hold float, so amounts
    /// read into the float types keep only about seven significant digits.
    /// </summary>
    public double Amount { get; set; }
    public string Currency { get; set; }
}

public class NetCost
{
    public double Amount { get; set; }
    public string Currency { get; set; }
}

public class InfoItems
{
    public string Title { get; set; }
    public string Description { get; set; }
}

public class Bookings
{
    public int BookingIndex { get; set; }
    public string BookingRef { get; set; }
    public int Status { get; set; }
    public Establishment Establishment { get; set; }
    public IList<Rooms> Rooms { get; set; }
    public IList<InfoItems> InfoItems { get; set; }
    public IList<object> ErrorMessage { get; set; }
    /// <summary>
    /// CheckInDate and CheckOutDate are strings here but DateTime in Application, so the two types
    /// hold dates in different forms.
    /// </summary>
    public string CheckInDate { get; set; }
    public string CheckOutDate { get; set; }
    public string AffilateRef { get; set; }
}

public class Application
{
    public string BookingRef { get; set; }
    public int Status { get; set; }
    public Establishment Establishment { get; set; }
    public IList<Rooms> Rooms { get; set; }
    public IList<InfoItems> InfoItems { get; set; }
    public IList<object> ErrorMessage { get; set; }
    public IList<object> Errors { get; set; }
    public DateTime CheckInDate { get; set; }
    public DateTime CheckOutDate { get; set; }
    public string AffilateRef { get; set; }
    /// <summary>
    /// Each nested Bookings entry carries its own BookingRef, Status and Establishment alongside
    /// the Application's own values of those fields.
    /// </summary>
    public IList<Bookings> Bookings { get; set; }
    public IList<string> Messages { get; set; }
}

public class Extras
{
    public string ExtraTypeId { get; set; }
    public string ExtraId { get; set; }
    public string ExtraTitle { get; set; }
    public string OptionId { get; set; }
    public string OptionTitle { get; set; }
    public GrossCost GrossCost { get; set; }
    public NetCost NetCost { get; set; }
}

public class Extra
{
    public string ExtraId { get; set; }
    public string Title { get; set; }
    public string ExtraTypeId { get; set; }
    /// <summary>
    /// Each of these bool flags is false when no value is assigned.
    /// </summary>
    public bool RequiresFlightDetails { get; set; }
    public bool IsMandatory { get; set; }
    public bool IsOpaque { get; set; }
    public Option[] Options { get; set; }
    public bool IsBindingPrice { get; set; }
}

public class Option
{
    public string OptionId { get; set; }
    public string Title { get; set; }
    public string CustomerText { get; set; }
    public Netcost1 NetCost { get; set; }
    /// <summary>
    /// GrossCost is object while NetCost is typed, so a gross value has no Amount or Currency shape
    /// here.
    /// </summary>
    public object GrossCost { get; set; }
}

public class Netcost1
{
    public float Amount { get; set; }
    public string Currency { get; set; }
}

public class CancellationCharges
{
    public Charge Charge { get; set; }
    public DateTime ExpiryDate { get; set; }
    public DateTime ExpiryDateUTC { get; set; }
}

public class CancellationPolicyStatic
{
    /// <summary>
    /// Each CancellationPolicyStatic pairs a RoomName with its list of CancellationCharges, and
    /// each charge carries its own ExpiryDate.
    /// </summary>
    public IList<CancellationCharges> CancellationCharges { get; set; }
    public string RoomName { get; set; }
}

public class Applications
{
    public bool IsCancellable { get; set; }
    public Charge Charge { get; set; }
    public IList<CancellationPolicyStatic> CancellationPolicyStatic { get; set; }
}
