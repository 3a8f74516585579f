/*
 * Maps a pipe-separated list of amenity names onto BasicAmenity flags. Each item is lower-cased
 * and tested against one keyword chain, and only the first matching branch applies.
 * FilterHotelAmenities also appends a filter name to the caller's comma-separated FilterAmenities
 * for most branches, skipping names already present, while FilterRoomAmenities only sets flags.
 * Flags are only ever set to true, so calling either method again with more items adds to the
 * earlier result.
 */
using System;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    public static class FilterHotelAmenity
    {
        /// <summary>
        /// FilterAmenities must not be null once a branch that adds a name matches, since Contains
        /// is called on it; an empty string starts the list without a leading comma. Branch order
        /// decides overlaps: "spa pool" reaches the pool test first and sets only Pool, and
        /// "accessible bathroom" becomes "ible bathroom" and sets AccessibleBathroom.
        /// </summary>
        public static void FilterHotelAmenities(string amenityNames, ref BasicAmenity HotelAmenity, ref string FilterAmenities)
        {
            // A null amenityNames throws on Split; an empty string yields one empty item that
            // matches no branch.
            for (int i = 0; i <= amenityNames.Split('|').Length - 1; i++)
            {
                // "access" is removed before matching, and "ac" counts only as a whole word, so
                // "wheelchair access", "terrace" or "snack" do not set AC.
                string key = amenityNames.Split('|')[i].ToLower().Replace("access", "");
                //Air Condition
                if (key.Contains("air conditioning") || Regex.IsMatch(key, @"\bac\b") || key.Contains("airconditioning"))
                {
                    HotelAmenity.AC = true;
                    // The duplicate check is a case-sensitive substring test on the whole list.
                    // Example: starting from "", the items "Air conditioning|AC" give "AC" once,
                    // since the second item finds "AC" already there; starting from "Pool" they
                    // give "Pool,AC".
                    if (!FilterAmenities.Contains("AC"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "AC";
                }
                else if (key.Contains("wheelchair"))
                {
                    HotelAmenity.WheelchairAccessibleRooms = true;
                    if (!FilterAmenities.Contains("WheelchairAccessibleRooms"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "WheelchairAccessibleRooms";
                }
                else if (key.Contains("room service"))
                {
                    HotelAmenity.InRoomAccessibility = true;
                    if (!FilterAmenities.Contains("InRoomAccessibility"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "InRoomAccessibility";
                }
                else if (key.Contains("transfer") || key.Contains("airport shuttle available (surcharge applies)"))
                {
                    // The shuttle phrase must appear in full, so other shuttle wording without
                    // "transfer" falls through to the later branches.
                    HotelAmenity.FreeAirportTransfer = true;
                    if (!FilterAmenities.Contains("FreeAirportTransfer"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "FreeAirportTransfer";
                }
                else if (key.Contains("park"))
                {
                    // Any item containing "park", such as "parking nearby", lands here unless an
                    // earlier keyword matched first.
                    HotelAmenity.FreeParking = true;
                    if (!FilterAmenities.Contains("FreeParking"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "FreeParking";
                }
                else if (key.Contains("wi-fi") || key.Contains("wifi"))
                {
                    // Wi-Fi sets both InternetConnection and FreeWifi but adds only "FreeWifi" to
                    // the list.
                    HotelAmenity.InternetConnection = true;
                    HotelAmenity.FreeWifi = true;
                    if (!FilterAmenities.Contains("FreeWifi"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "FreeWifi";
                }
                else if (key.Contains("gym") || key.Contains("fitness"))
                {
                    HotelAmenity.Gym = true;
                    if (!FilterAmenities.Contains("Gym"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "Gym";
                }
                else if (key.StartsWith("pet ") || key.Contains(" pet ") || key.Contains(" pet") || key == "pet" || key == "no large pets allowed (over 5 kg)" || key == "yes large pets allowed (over 5 kg) (extra fee)")
                {
                    // Requiring a space beside "pet" keeps words such as "carpet" or "competition"
                    // out; both listed large-pet phrases also land here and set PetFriendly.
                    HotelAmenity.PetFriendly = true;
                    if (!FilterAmenities.Contains("PetFriendly"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "PetFriendly";
                }
                else if (key.Contains("pool"))
                {
                    HotelAmenity.Pool = true;
                    if (!FilterAmenities.Contains("Pool"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "Pool";
                }
                else if (key.Contains("spa"))
                {
                    HotelAmenity.Spa = true;
                    if (!FilterAmenities.Contains("Spa"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "Spa";
                }
                else if (key.Contains("bath"))
                    HotelAmenity.AccessibleBathroom = true;
                else if (key.Contains("bar"))
                {
                    // The bath, shower and kitchen branches set their flags but add no filter
                    // name. Because "bath" is tested earlier, an item holding both "bath" and
                    // "bar" sets only AccessibleBathroom.
                    HotelAmenity.Bar = true;
                    if (!FilterAmenities.Contains("Bar"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "Bar";
                }
                else if (key.Contains("shower"))
                    HotelAmenity.RollInShower = true;
                else if (key.Contains("internet"))
                {
                    // Reached only for items without "wi-fi" or "wifi" that matched no earlier
                    // keyword; it sets FreeWifi too, yet adds "InternetConnection" to the list
                    // rather than "FreeWifi".
                    HotelAmenity.InternetConnection = true;
                    HotelAmenity.FreeWifi = true;
                    if (!FilterAmenities.Contains("InternetConnection"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "InternetConnection";
                }
                else if (key.Contains("tv") || key.Contains("television") || key.Contains("t.v"))
                {
                    // The "t.v" test covers dotted spellings such as "t.v." that the plain "tv"
                    // test misses.
                    HotelAmenity.TV = true;
                    if (!FilterAmenities.Contains("TV"))
                        FilterAmenities = FilterAmenities + (!string.IsNullOrEmpty(FilterAmenities) ? "," : "") + "TV";
                }
                else if (key.Contains("kitchen"))
                    HotelAmenity.Kitchen = true;
            }
        }

        /// <summary>
        /// This is the same keyword order as FilterHotelAmenities, but it only sets flags and
        /// builds no filter list. Here "internet" joins the Wi-Fi branch, and "pet" or "pets" counts
        /// as a whole word.
        /// </summary>
        public static void FilterRoomAmenities(string amenityNames, ref BasicAmenity HotelAmenity)
        {
            for (int i = 0; i <= amenityNames.Split('|').Length - 1; i++)
            {
                // Example: "Free Wi-Fi|Pet-friendly rooms|Carpet" sets InternetConnection,
                // FreeWifi and PetFriendly; "carpet" fails the whole-word pet test and matches no
                // other branch.
                string s = amenityNames.Split('|')[i].ToLower().Replace("access", "");

                //Air Condition
                if (s.Contains("air conditioning") || Regex.IsMatch(s, @"\bac\b") || s.Contains("airconditioning"))
                    HotelAmenity.AC = true;
                else if (s.Contains("wheelchair"))
                    HotelAmenity.WheelchairAccessibleRooms = true;
                else if (s.Contains("room service"))
                    HotelAmenity.InRoomAccessibility = true;
                else if (s.Contains("transfer") || s.Contains("airport shuttle available (surcharge applies)"))
                    HotelAmenity.FreeAirportTransfer = true;
                else if (s.Contains("park"))
                    HotelAmenity.FreeParking = true;
                else if (s.Contains("wi-fi") || s.Contains("wifi") || s.Contains("internet"))
                {
                    // Because "internet" is tested here, "internet in bar" sets the internet flags
                    // in this method, while FilterHotelAmenities reaches its bar test first and
                    // sets Bar.
                    HotelAmenity.InternetConnection = true;
                    HotelAmenity.FreeWifi = true;
                }
                else if (s.Contains("gym") || s.Contains("fitness"))
                    HotelAmenity.Gym = true;
                else if (Regex.IsMatch(s, @"\bpets?\b"))
                    HotelAmenity.PetFriendly = true;
                else if (s.Contains("pool"))
                    HotelAmenity.Pool = true;
                else if (s.Contains("spa"))
                    HotelAmenity.Spa = true;
                else if (s.Contains("bath"))
                    HotelAmenity.AccessibleBathroom = true;
                else if (s.Contains("bar"))
                    HotelAmenity.Bar = true;
                else if (s.Contains("shower"))
                    HotelAmenity.RollInShower = true;
                else if (s.Contains("tv") || s.Contains("television") || s.Contains("t.v"))
                    HotelAmenity.TV = true;
                else if (s.Contains("kitchen"))
                    HotelAmenity.Kitchen = true;
            }
        }
    }
}
