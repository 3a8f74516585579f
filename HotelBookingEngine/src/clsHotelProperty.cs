/*
 * Builds hotel search and room responses from DataSet rows, and clears out old temporary XML
 * files. GetCommonHotelInfo picks the row for one stay from a city table, passes it to
 * GetHotelProperties, and merges its amenities, property types and star rating into the search
 * response's comma-separated filter lists. The GetHotelData overloads fill a room response from up
 * to four tables of hotel fields, description sections, facilities and images, and room facilities
 * go through FilterHotelAmenity.FilterRoomAmenities. When a hotel row is found the hotel code
 * becomes "GTHotelId|code", and with a null id or no row it usually becomes "|code". GetStarRating
 * screens ratings on both paths, and GetCityInfo fills blank location fields from city data.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    public static class HotelProperty
    {
        /// <summary>
        /// Copies one hotel row into the stay's BasicPropertyInfo, replacing its Address object,
        /// and returns the raw FacilityNames text through FilterAmenity. Example: HotelCode "ABC"
        /// with GTHotelId 123 becomes "123|ABC"; with a null id it becomes "|ABC".
        /// </summary>
        public static void GetHotelProperties(ref HotelStay response, System.Data.DataRow dr, System.Data.DataSet dsHotel, ref string FilterAmenity)
        {

            // Any exception, for instance from a column missing in the row, is swallowed here;
            // fields set before it stay in place and the rest are left unchanged.
            try
            {
                string GTCode = "|" + response.BasicPropertyInfo.HotelCode;
                response.BasicPropertyInfo.Address = new AddressType();
                if (dr["GTHotelId"] != DBNull.Value)
                    response.BasicPropertyInfo.HotelCode = Convert.ToString(dr["GTHotelId"]) + GTCode;
                else
                    response.BasicPropertyInfo.HotelCode = GTCode;
                if (dr["HotelAddress"] != DBNull.Value)
                {
                    response.BasicPropertyInfo.Address.AddressLines = new string[1];
                    response.BasicPropertyInfo.Address.AddressLines[0] = Convert.ToString(dr["HotelAddress"]);
                }
                if (dr["CityName"] != DBNull.Value)
                    response.BasicPropertyInfo.Address.CityName = Convert.ToString(dr["CityName"]);
                if (dr["Latitude"] != DBNull.Value)
                    response.BasicPropertyInfo.Latitude = Convert.ToString(dr["Latitude"]);
                if (dr["Longitude"] != DBNull.Value)
                    response.BasicPropertyInfo.Longitude = Convert.ToString(dr["Longitude"]);
                if (dr["HotelPicture"] != DBNull.Value)
                    response.BasicPropertyInfo.HotelPictures = Convert.ToString(dr["HotelPicture"]);
                if (dr["StarRating"] != DBNull.Value)
                    response.BasicPropertyInfo.StarRating = GetStarRating(Convert.ToString(dr["StarRating"]));
                if (dr["HotelName"] != DBNull.Value)
                    response.BasicPropertyInfo.HotelName = Convert.ToString(dr["HotelName"]).Trim();
                if (dr["HotelDescription"] != DBNull.Value)
                    response.BasicPropertyInfo.HotelDescription = "<br/>" + Convert.ToString(dr["HotelDescription"]);
                if (dr["PropertyType"] != DBNull.Value)
                    response.BasicPropertyInfo.PropertyType = Convert.ToString(dr["PropertyType"]);
                if (dr["FacilityNames"] != DBNull.Value)
                    FilterAmenity = Convert.ToString(dr["FacilityNames"]);

            }
            catch (Exception) { }
        }
        /// <summary>
        /// Fills a room response from up to four tables, each read only when present and non-empty:
        /// row 0 of table 0 for hotel fields, row 0 of table 1 for description sections, table 2
        /// for facilities and table 3 for images.
        /// </summary>
        public static void GetHotelData(ref HotelRoomRS response, System.Data.DataSet dsHotel, ref BasicAmenity RoomAmenities, ref string OtherAmenities)
        {
            // The bar is added before anything else, so a second call on the same response would
            // add it twice; when table 0 has no rows the code stays "|code".
            response.HotelCode = "|" + response.HotelCode;
            if (dsHotel.Tables.Count > 0 && dsHotel.Tables[0].Rows.Count > 0)
            {
                System.Data.DataRow dr = dsHotel.Tables[0].Rows[0];
                if (dr != null)
                {
                    string GTCode = response.HotelCode;
                    if (dr["GTHotelId"] != DBNull.Value)
                        response.HotelCode = Convert.ToString(dr["GTHotelId"]) + GTCode;
                    else
                        response.HotelCode = GTCode;
                    if (dr["HotelName"] != DBNull.Value)
                        response.HotelName = Convert.ToString(dr["HotelName"]).Trim();
                    if (dr["HotelAddress"] != DBNull.Value)
                        response.Address = Convert.ToString(dr["HotelAddress"]);
                    if (dr["CityName"] != DBNull.Value)
                        response.CityName = Convert.ToString(dr["CityName"]);
                    if (dr["CountryName"] != DBNull.Value)
                        response.CountryName = Convert.ToString(dr["CountryName"]);
                    if (dr["PostCode"] != DBNull.Value)
                        response.PostCode = Convert.ToString(dr["PostCode"]);
                    if (dr["HotelPhone"] != DBNull.Value)
                        response.PhoneNo = Convert.ToString(dr["HotelPhone"]);
                    if (dr["HotelFax"] != DBNull.Value)
                        response.FaxNo = Convert.ToString(dr["HotelFax"]);
                    if (dr["HotelEmail"] != DBNull.Value)
                        response.Email = Convert.ToString(dr["HotelEmail"]);
                    if (dr["CheckInTime"] != DBNull.Value)
                        response.CheckInTime = Convert.ToString(dr["CheckInTime"]);
                    if (dr["CheckOutTime"] != DBNull.Value)
                        response.CheckOutTime = Convert.ToString(dr["CheckOutTime"]);
                    if (dr["Latitude"] != DBNull.Value)
                        response.Latitude = Convert.ToString(dr["Latitude"]);
                    if (dr["Longitude"] != DBNull.Value)
                        response.Longitude = Convert.ToString(dr["Longitude"]);
                    if (dr["StarRating"] != DBNull.Value)
                        response.StarRating = GetStarRating(Convert.ToString(dr["StarRating"]));

                    if (dsHotel.Tables.Count > 1 && dsHotel.Tables[1] != null && dsHotel.Tables[1].Rows.Count > 0)
                    {
                        System.Data.DataRow dr1 = null;
                        dr1 = dsHotel.Tables[1].Rows[0];

                        if (dr1 != null)
                        {
                            // Each non-empty section is appended as HTML, and all but the first
                            // and the last get a bold heading. Example: description "Nice" and
                            // meals "Buffet" give "<br/>Nice<br/><b>Meals</b> <br/>Buffet".
                            string hotelDescription = string.Empty;

                            // Convert.ToString turns DBNull into an empty string, so null sections
                            // are skipped like empty ones.
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["HotelDescription"])))
                                hotelDescription = hotelDescription + "<br/>" + Convert.ToString(dr1["HotelDescription"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["LocationDescription"])))
                                hotelDescription = hotelDescription + "<br/><b>Location Description</b> <br/>" + Convert.ToString(dr1["LocationDescription"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["Facilities"])))
                                hotelDescription = hotelDescription + "<br/><b>Facilities</b> <br/>" + Convert.ToString(dr1["Facilities"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["RoomDescription"])))
                                hotelDescription = hotelDescription + "<br/><b>Room Description</b> <br/>" + Convert.ToString(dr1["RoomDescription"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["SportsEntertainment"])))
                                hotelDescription = hotelDescription + "<br/><b>Sports Entertainment</b> <br/>" + Convert.ToString(dr1["SportsEntertainment"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["Meals"])))
                                hotelDescription = hotelDescription + "<br/><b>Meals</b> <br/>" + Convert.ToString(dr1["Meals"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["Payment"])))
                                hotelDescription = hotelDescription + "<br/><b>Payment</b> <br/>" + Convert.ToString(dr1["Payment"]);
                            if (!string.IsNullOrEmpty(Convert.ToString(dr1["Others"])))
                                hotelDescription = hotelDescription + "<br/>" + Convert.ToString(dr1["Others"]);
                            response.HotelDescription = hotelDescription;
                        }
                    }

                    if (dsHotel.Tables.Count > 2 && dsHotel.Tables[2] != null && dsHotel.Tables[2].Rows.Count > 0)
                    {
                        // Facility rows are split in two: room facilities whose Value is "true",
                        // plus any name containing "Internet" (case-sensitive), are joined with
                        // "|" for FilterRoomAmenities, and every other row becomes a
                        // HotelFacilities entry.
                        string RoomAmenitiesValue = string.Empty;
                        BasicAmenity PropertyAmenity = new BasicAmenity();
                        string PropertyAmenityValue = string.Empty;
                        response.Facilities = new List<HotelFacilities>();
                        foreach (System.Data.DataRow drRoomFacility in dsHotel.Tables[2].Rows)
                        {
                            // Example: a row (Distances, Airport, 12, km) becomes Type
                            // "Distances", Description "Airport" and Value "12 km"; other sections
                            // get no unit.
                            if ((((Convert.ToString(drRoomFacility["SectionName"]).ToLower() == "room facilities" && Convert.ToString(drRoomFacility["Value"]).ToLower() == "true") || (Convert.ToString(drRoomFacility["FacilityName"]).Contains("Internet")))))
                                RoomAmenitiesValue = RoomAmenitiesValue + (!string.IsNullOrEmpty(RoomAmenitiesValue) ? "|" : "") + Convert.ToString(drRoomFacility["FacilityName"]);
                            else
                                response.Facilities.Add(new HotelFacilities() { Type = Convert.ToString(drRoomFacility["SectionName"]), Description = Convert.ToString(drRoomFacility["FacilityName"]), Value = Convert.ToString(drRoomFacility["Value"]) + (Convert.ToString(drRoomFacility["SectionName"]).ToLower() == "distances" ? " " + Convert.ToString(drRoomFacility["Unit"]) : "") });
                        }
                        // RoomAmenities is reset whenever table 2 has rows, even when no room
                        // amenity is found, while OtherAmenities keeps the caller's value unless
                        // one is found.
                        RoomAmenities = new BasicAmenity();
                        if (RoomAmenitiesValue != "")
                        {
                            HotelBookingEngine.FilterHotelAmenity.FilterRoomAmenities(RoomAmenitiesValue, ref RoomAmenities);
                            OtherAmenities = RoomAmenitiesValue;
                        }

                    }
                    if (dsHotel.Tables.Count > 3 && dsHotel.Tables[3] != null && dsHotel.Tables[3].Rows.Count > 0)
                    {
                        System.Collections.Generic.List<Image> imagelist = new System.Collections.Generic.List<Image>();
                        Image image = new Image();
                        // URL columns are tried in the order URL3, URL2, URL4, URL1, URL. A DBNull
                        // column converts to an empty string, so the next column is tried, and
                        // each of the five columns must exist in table 3 or the indexer throws.
                        foreach (System.Data.DataRow imgrow in dsHotel.Tables[3].Rows)
                        {
                            image = new Image();
                            image.Caption = Convert.ToString(imgrow["Caption"]);
                            if (imgrow["URL3"] != null)
                                image.Url = Convert.ToString(imgrow["URL3"]);
                            if (imgrow["URL2"] != null && string.IsNullOrEmpty(image.Url))
                                image.Url = Convert.ToString(imgrow["URL2"]);
                            if (imgrow["URL4"] != null && string.IsNullOrEmpty(image.Url))
                                image.Url = Convert.ToString(imgrow["URL4"]);
                            if (imgrow["URL1"] != null && string.IsNullOrEmpty(image.Url))
                                image.Url = Convert.ToString(imgrow["URL1"]);
                            if (imgrow["URL"] != null && string.IsNullOrEmpty(image.Url))
                                image.Url = Convert.ToString(imgrow["URL"]);

                            imagelist.Add(image);
                        }
                        response.Images = imagelist.ToArray();
                    }
                }
                else
                {
                    response.HotelCode = "|" + response.HotelCode;
                }
            }
        }
        /// <summary>
        /// Fills a room response from the city-wide hotel table: only the row whose supplier column
        /// lists ",HotelCode," is used. One hotel's data (no supplier column) is used as it is.
        /// </summary>
        public static void GetHotelData(ref HotelRoomRS response, System.Data.DataSet dsHotel, string HotelCode, string SupplierName, ref BasicAmenity RoomAmenities, ref string OtherAmenities)
        {
            if (!dsHotel.Tables[0].Columns.Contains(SupplierName))
            {
                GetHotelData(ref response, dsHotel, ref RoomAmenities, ref OtherAmenities);
                return;
            }
            // Clone copies only the schema, so tables 1 to 3 of the copy stay empty and this path
            // fills only the table 0 fields; description, facilities and images are not set, and
            // RoomAmenities and OtherAmenities keep the caller's values.
            System.Data.DataSet dsOneHotel = dsHotel.Clone();
            // Doubling single quotes keeps the code inside the expression's string literal. The
            // pattern needs a comma on each side of the code in the stored text itself, so "A1,B2"
            // matches neither code while ",A1,B2," matches both. With no match the code becomes
            // "|code", and with several the first imported row is used.
            foreach (System.Data.DataRow dr in dsHotel.Tables[0].Select(SupplierName + " LIKE '%," + HotelCode.Replace("'", "''") + ",%'"))
                dsOneHotel.Tables[0].ImportRow(dr);
            GetHotelData(ref response, dsOneHotel, ref RoomAmenities, ref OtherAmenities);
        }
        /// <summary>
        /// Fills the stay from the first row of table 0 that belongs to its hotel code and merges
        /// that row's amenities, property types and star rating into the response filters. A column
        /// named after SupplierName must exist for any supplier other than "ENT", or the indexer
        /// throws. Nothing happens when dsHotel is null, and response.Filter must be set once a row
        /// matches.
        /// </summary>
        public static void GetCommonHotelInfo(System.Data.DataSet dsHotel, string SupplierName, ref HotelSearchRS response, ref HotelStay stay)
        {
            System.Data.DataRow dr = null;
            if (dsHotel != null && dsHotel.Tables[0].Rows.Count > 0)
            {
                foreach (System.Data.DataRow drHotel in dsHotel.Tables[0].Rows)
                {
                    // For "ENT", GTHotelId must be the code. For other suppliers, the column
                    // named after the supplier holds a comma-wrapped list and must contain
                    // ",code,".
                    if (("," + drHotel[(SupplierName == "ENT" ? "GTHotelId" : SupplierName)].ToString() + ",").Contains("," + stay.BasicPropertyInfo.HotelCode + ","))
                    {
                        dr = drHotel;
                        break;
                    }
                }
                if (dr != null)
                {
                    string FilterAmenity = string.Empty;
                    HotelBookingEngine.HotelProperty.GetHotelProperties(ref stay, dr, dsHotel, ref FilterAmenity);
                    if (!string.IsNullOrEmpty(FilterAmenity))
                    {
                        // FacilityNames is appended as it is, with no duplicate check, unlike the
                        // property type and rating lists below.
                        response.Filter.BasicAmenities = response.Filter.BasicAmenities + (!string.IsNullOrEmpty(response.Filter.BasicAmenities) ? "," : "") + FilterAmenity;
                        stay.BasicPropertyInfo.HotelFacility = FilterAmenity;
                    }
                    // Example: with the filter at "HOTEL", a stay type "Hotel,Resort" gives
                    // "HOTEL,RESORT", while the stay's own PropertyType keeps its case.
                    if (!string.IsNullOrEmpty(stay.BasicPropertyInfo.PropertyType) && stay.BasicPropertyInfo.PropertyType.Contains(","))
                    {
                        for (int j = 0; j <= stay.BasicPropertyInfo.PropertyType.Split(',').Length - 1; j++)
                        {
                            // The comma wrapping makes this an exact-item check, so "HOTEL" is added
                            // even when "APARTHOTEL" is already listed.
                            if (stay.BasicPropertyInfo.PropertyType != null && (response.Filter.PropertyType == null || !("," + response.Filter.PropertyType + ",").Contains("," + stay.BasicPropertyInfo.PropertyType.Split(',')[j].ToUpper() + ",")))
                                response.Filter.PropertyType = response.Filter.PropertyType + (!string.IsNullOrEmpty(response.Filter.PropertyType) ? "," : "") + stay.BasicPropertyInfo.PropertyType.Split(',')[j].ToUpper();
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(stay.BasicPropertyInfo.PropertyType) && (response.Filter.PropertyType == null || !("," + response.Filter.PropertyType + ",").Contains("," + stay.BasicPropertyInfo.PropertyType.ToUpper() + ",")))
                            response.Filter.PropertyType = response.Filter.PropertyType + (!string.IsNullOrEmpty(response.Filter.PropertyType) ? "," : "") + stay.BasicPropertyInfo.PropertyType.ToUpper();
                    }
                    // GetStarRating has already blanked unaccepted ratings, so only accepted
                    // values can join the HotelRating list.
                    if (!string.IsNullOrEmpty(stay.BasicPropertyInfo.StarRating) && (response.Filter.HotelRating == null || !("," + response.Filter.HotelRating + ",").Contains("," + stay.BasicPropertyInfo.StarRating + ",")))
                        response.Filter.HotelRating = response.Filter.HotelRating + (!string.IsNullOrEmpty(response.Filter.HotelRating) ? "," : "") + stay.BasicPropertyInfo.StarRating;
                }
                else
                {
                    // With no matching row the stay keeps its own data and only its code gains the
                    // leading bar.
                    stay.BasicPropertyInfo.HotelCode = "|" + stay.BasicPropertyInfo.HotelCode;
                }
            }
        }

        /// <summary>
        /// Only blank fields are filled, so values already taken from the hotel row win over the
        /// city's.
        /// </summary>
        public static void GetCityInfo(ref HotelRoomRS response, HotelCity HotelCity)
        {
            if (string.IsNullOrEmpty(response.CityName) && !string.IsNullOrEmpty(HotelCity.CityName))
                response.CityName = HotelCity.CityName;
            if (string.IsNullOrEmpty(response.CountryName) && !string.IsNullOrEmpty(HotelCity.CountryName))
                response.CountryName = HotelCity.CountryName;
            if (string.IsNullOrEmpty(response.Latitude) && !string.IsNullOrEmpty(HotelCity.Latitude))
                response.Latitude = HotelCity.Latitude;
            if (string.IsNullOrEmpty(response.Longitude) && !string.IsNullOrEmpty(HotelCity.Longitude))
                response.Longitude = HotelCity.Longitude;
        }
        /// <summary>
        /// Accepts only the exact strings 1 to 7 in half steps after trimming, and returns the
        /// input untrimmed; "4.0", "3 stars" or "" give an empty string. A null Rating throws.
        /// </summary>
        public static string GetStarRating(string Rating)
        {
            if (Rating.Trim() != "1" && Rating.Trim() != "1.5" && Rating.Trim() != "2" && Rating.Trim() != "2.5" && Rating.Trim() != "3" && Rating.Trim() != "3.5" && Rating.Trim() != "4"
                && Rating.Trim() != "4.5" && Rating.Trim() != "5" && Rating.Trim() != "5.5" && Rating.Trim() != "6" && Rating.Trim() != "6.5" && Rating.Trim() != "7")
                return string.Empty;
            else return Rating;
        }
    }    

    public static class DeleteFile
    {
        /// <summary>
        /// Deletes files anywhere under the temporary hotel XML folder whose last write is more
        /// than 2880 minutes (two days) before now, comparing both in local time. An error on one
        /// file is logged and the loop goes on. A missing folder makes GetFiles throw before the
        /// loop, outside both catches.
        /// </summary>
        public static void DeleteFiles()
        {
            string folder = System.Web.Hosting.HostingEnvironment.MapPath("~/StaticData/Temp/HotelXml/");
            string[] filePaths = System.IO.Directory.GetFiles(folder,"*", System.IO.SearchOption.AllDirectories);
            foreach (string filePath in filePaths)
            {
                try
                {
                    // Any path below the folder containing "Booking" or "Cancel", in any folder or
                    // file name, is kept regardless of age. The check is case-sensitive.
                    if (!filePath.Substring(folder.Length).Contains("Booking") && !filePath.Substring(folder.Length).Contains("Cancel"))
                    {
                        System.IO.FileInfo file = new System.IO.FileInfo(filePath);
                        file.Refresh();
                        DateTime time = file.LastWriteTime;
                        // Example: when run at noon, files last written before noon two days
                        // earlier are deleted.
                        DateTime cutoff = DateTime.Now.AddMinutes(-2880);
                        if (cutoff > time)
                        {
                            try
                            {
                                System.IO.File.Delete(file.FullName);
                            }
                            catch (Exception ex1)
                            {
                                Core.Audit.Add(Guid.NewGuid().ToString(), Core.EventType.Exception.ToString(), ex1.Message, ex1.ToString(), "DeleteFiles", false, "", "", 0, 0);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Core.Audit.Add(Guid.NewGuid().ToString(), Core.EventType.Exception.ToString(), ex.Message, ex.ToString(), "DeleteFiles", false, "", "", 0, 0);
                }
            }
        }    
    }
}
