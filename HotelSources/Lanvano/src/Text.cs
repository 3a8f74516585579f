/*
 * Defines XmlSerializer mappings for a hotel availability payload, plus one typed cancellation
 * record. A hotel element nests alerts, room options and hotel info, and each room option carries
 * its price, cancellation policies, restrictions, meal basis and room numbers. Every mapped leaf
 * value, including dates, prices, percentages and flags, is held as a string, so deserialization
 * does no number, date or boolean parsing. CommonCancelPolicy stands apart: it has no XML
 * attributes and uses decimal and DateTime.
 */
using System.Xml.Serialization;
using System;
using System.Collections.Generic;

/// <summary>
/// XmlRoot names the element only when a class is serialized as the document root; when nested, the
/// element name comes from the XmlElement attribute on the owning property.
/// </summary>
[XmlRoot(ElementName = "alert")]
public class Alert
{
    [XmlElement(ElementName = "title")]
    public string Title { get; set; }
    [XmlElement(ElementName = "description")]
    public string Description { get; set; }
    [XmlElement(ElementName = "fromDate")]
    public string FromDate { get; set; }
    [XmlElement(ElementName = "toDate")]
    public string ToDate { get; set; }
}

[XmlRoot(ElementName = "alerts")]
public class Alerts
{
    /// <summary>
    /// Because XmlElement sits on a list, repeated alert elements are read directly inside alerts,
    /// with no extra wrapper element per item.
    /// </summary>
    [XmlElement(ElementName = "alert")]
    public List<Alert> Alert { get; set; }
}

[XmlRoot(ElementName = "roomTotalPrice")]
public class RoomTotalPrice
{
    [XmlElement(ElementName = "price")]
    public string Price { get; set; }
    /// <summary>
    /// The price type is read from an attribute on roomTotalPrice, while the price itself is read
    /// from a child element.
    /// </summary>
    [XmlAttribute(AttributeName = "priceType")]
    public string PriceType { get; set; }
}

[XmlRoot(ElementName = "cancellationCharge")]
public class CancellationCharge
{
    /// <summary>
    /// Percentage and amount are separate strings, and both are kept as written in the source XML.
    /// </summary>
    [XmlElement(ElementName = "percentage")]
    public string Percentage { get; set; }
    [XmlElement(ElementName = "amount")]
    public string Amount { get; set; }
}

[XmlRoot(ElementName = "cancellationPolicy")]
public class CancellationPolicy
{
    [XmlElement(ElementName = "appliesFrom")]
    public string AppliesFrom { get; set; }
    [XmlElement(ElementName = "fullStay")]
    public string FullStay { get; set; }
    [XmlElement(ElementName = "cancellationCharge")]
    public CancellationCharge CancellationCharge { get; set; }
}

[XmlRoot(ElementName = "cancellationPolicies")]
public class CancellationPolicies
{
    /// <summary>
    /// Each cancellationPolicy child adds one entry to this list, in document order.
    /// </summary>
    [XmlElement(ElementName = "cancellationPolicy")]
    public List<CancellationPolicy> CancellationPolicy { get; set; }
    /// <summary>
    /// Refundable is stored as the raw attribute text and is not converted to a bool.
    /// </summary>
    [XmlAttribute(AttributeName = "refundable")]
    public string Refundable { get; set; }
}

[XmlRoot(ElementName = "value")]
public class Value
{
    [XmlAttribute(AttributeName = "id")]
    public string Id { get; set; }
    /// <summary>
    /// XmlText takes the element's text content next to its id attribute, so &lt;value
    /// id="3"&gt;x&lt;/value&gt; gives Id "3" and Text "x".
    /// </summary>
    [XmlText]
    public string Text { get; set; }
}

[XmlRoot(ElementName = "roomRestriction")]
public class RoomRestriction
{
    [XmlElement(ElementName = "value")]
    public List<Value> Value { get; set; }
    [XmlAttribute(AttributeName = "typeId")]
    public string TypeId { get; set; }
}

[XmlRoot(ElementName = "roomRestrictions")]
public class RoomRestrictions
{
    /// <summary>
    /// This maps a single roomRestriction element rather than a list, unlike the repeated elements
    /// elsewhere in this file.
    /// </summary>
    [XmlElement(ElementName = "roomRestriction")]
    public RoomRestriction RoomRestriction { get; set; }
}

[XmlRoot(ElementName = "includedMeal")]
public class IncludedMeal
{
    [XmlElement(ElementName = "mealID")]
    public string MealID { get; set; }
    [XmlElement(ElementName = "mealType")]
    public string MealType { get; set; }
    [XmlElement(ElementName = "description")]
    public string Description { get; set; }
}

[XmlRoot(ElementName = "includedMeals")]
public class IncludedMeals
{
    /// <summary>
    /// Only one includedMeal element is mapped here, even though the mealBasis element has a
    /// multipleMealBasis attribute.
    /// </summary>
    [XmlElement(ElementName = "includedMeal")]
    public IncludedMeal IncludedMeal { get; set; }
}

[XmlRoot(ElementName = "mealBasis")]
public class MealBasis
{
    [XmlElement(ElementName = "includedMeals")]
    public IncludedMeals IncludedMeals { get; set; }
    [XmlAttribute(AttributeName = "mealBasisCode")]
    public string MealBasisCode { get; set; }
    [XmlAttribute(AttributeName = "multipleMealBasis")]
    public string MultipleMealBasis { get; set; }
}

[XmlRoot(ElementName = "roomNumbers")]
public class RoomNumbers
{
    /// <summary>
    /// Each roomNumber element becomes one string in this list.
    /// </summary>
    [XmlElement(ElementName = "roomNumber")]
    public List<string> RoomNumber { get; set; }
}

[XmlRoot(ElementName = "roomOption")]
public class RoomOption
{
    [XmlElement(ElementName = "rateIdentifier")]
    public string RateIdentifier { get; set; }
    [XmlElement(ElementName = "roomDescription")]
    public string RoomDescription { get; set; }
    [XmlElement(ElementName = "roomTotalPrice")]
    public RoomTotalPrice RoomTotalPrice { get; set; }
    [XmlElement(ElementName = "availabilityStatus")]
    public string AvailabilityStatus { get; set; }
    [XmlElement(ElementName = "cancellationPolicies")]
    public CancellationPolicies CancellationPolicies { get; set; }
    [XmlElement(ElementName = "roomRestrictions")]
    public RoomRestrictions RoomRestrictions { get; set; }
    [XmlElement(ElementName = "mealBasis")]
    public MealBasis MealBasis { get; set; }
    [XmlElement(ElementName = "roomNumbers")]
    public RoomNumbers RoomNumbers { get; set; }
    /// <summary>
    /// The allowModifications, packageRate and roomTypeCode values are attributes on roomOption,
    /// while the other room option fields are child elements.
    /// </summary>
    [XmlAttribute(AttributeName = "allowModifications")]
    public string AllowModifications { get; set; }
    [XmlAttribute(AttributeName = "packageRate")]
    public string PackageRate { get; set; }
    [XmlAttribute(AttributeName = "roomTypeCode")]
    public string RoomTypeCode { get; set; }
}

[XmlRoot(ElementName = "roomOptions")]
public class RoomOptions
{
    [XmlElement(ElementName = "roomOption")]
    public List<RoomOption> RoomOption { get; set; }
}

[XmlRoot(ElementName = "hotelInfo")]
public class HotelInfo
{
    [XmlElement(ElementName = "hotelName")]
    public string HotelName { get; set; }
    [XmlElement(ElementName = "category")]
    public string Category { get; set; }
    [XmlElement(ElementName = "starRating")]
    public string StarRating { get; set; }
    [XmlElement(ElementName = "cityName")]
    public string CityName { get; set; }
}

[XmlRoot(ElementName = "hotel")]
public class Hotel
{
    [XmlElement(ElementName = "productCode")]
    public string ProductCode { get; set; }
    [XmlElement(ElementName = "currencyCode")]
    public string CurrencyCode { get; set; }
    [XmlElement(ElementName = "alerts")]
    public Alerts Alerts { get; set; }
    [XmlElement(ElementName = "roomOptions")]
    public RoomOptions RoomOptions { get; set; }
    [XmlElement(ElementName = "hotelInfo")]
    public HotelInfo HotelInfo { get; set; }
}

/// <summary>
/// This record uses typed values instead of XML strings: Amount is a decimal, and Start and End are
/// DateTime values that bound the period the charge covers.
/// </summary>
public class CommonCancelPolicy
{
    public decimal Amount { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public string Room { get; set; }
}
