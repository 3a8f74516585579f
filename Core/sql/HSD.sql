-- HSD: the static hotel data that Core.Dal reads (connection string "HSD"), for MariaDB.
-- Tables and the stored procedures called by HotelCity, HotelStaticData, CityDetail and
-- SupplierList. Load it into an empty database HSD: mariadb HSD < HSD.sql
--
-- A procedure parameter has the name of its C# SqlParameter without the "@" (MySqlConnector binds
-- by name). Where a parameter and a column share a name, the bare name is the parameter, so
-- columns are always written with their table alias.

-- Cities, with each supplier's code of the city; NULL when the supplier does not serve it.
CREATE TABLE City (
    GTCityId INT NOT NULL PRIMARY KEY,
    DestinationId INT NOT NULL DEFAULT 0,
    CityName VARCHAR(100) NOT NULL,
    CountryCode VARCHAR(2) NOT NULL,
    CountryName VARCHAR(100) NOT NULL,
    Latitude VARCHAR(20),
    Longitude VARCHAR(20),
    LanvanoCode VARCHAR(50),
    DOTWCode VARCHAR(50),
    TotalStayCode VARCHAR(50),
    ASACode VARCHAR(50),
    RateHawkCode VARCHAR(50),
    OlympiaCode VARCHAR(50),
    LantenixCode VARCHAR(50),
    HotelsProCode VARCHAR(50),
    StubaCode VARCHAR(50),
    TBOCode VARCHAR(50),
    WebbedsSunHotelsCode VARCHAR(50),
    YouTravelCode VARCHAR(50)
) DEFAULT CHARSET = utf8mb4;

-- Suppliers; SourceId is the HotelSource number.
CREATE TABLE Supplier (
    SourceId INT NOT NULL PRIMARY KEY,
    SupplierCode VARCHAR(3) NOT NULL,
    SupplierName VARCHAR(50) NOT NULL
) DEFAULT CHARSET = utf8mb4;

-- Hotels (GTHotelId is the internal hotel id). StarRating is text: "4", "4.5".
CREATE TABLE Hotel (
    GTHotelId INT NOT NULL PRIMARY KEY,
    GTCityId INT NOT NULL,
    HotelName VARCHAR(200) NOT NULL,
    HotelAddress VARCHAR(300),
    PostCode VARCHAR(20),
    HotelPhone VARCHAR(50),
    HotelFax VARCHAR(50),
    HotelEmail VARCHAR(100),
    CheckInTime VARCHAR(20),
    CheckOutTime VARCHAR(20),
    Latitude VARCHAR(20),
    Longitude VARCHAR(20),
    StarRating VARCHAR(5),
    HotelPicture VARCHAR(500),
    PropertyType VARCHAR(100),
    FacilityNames VARCHAR(1000)
) DEFAULT CHARSET = utf8mb4;

-- Each supplier's codes of a hotel; a hotel may have several codes at one supplier.
CREATE TABLE HotelSupplierCode (
    GTHotelId INT NOT NULL,
    SourceId INT NOT NULL,
    HotelCode VARCHAR(50) NOT NULL,
    PRIMARY KEY (GTHotelId, SourceId, HotelCode)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE HotelText (
    GTHotelId INT NOT NULL PRIMARY KEY,
    HotelDescription TEXT,
    LocationDescription TEXT,
    Facilities TEXT,
    RoomDescription TEXT,
    SportsEntertainment TEXT,
    Meals TEXT,
    Payment TEXT,
    Others TEXT
) DEFAULT CHARSET = utf8mb4;

-- SectionName "Room facilities" with Value "true" marks a room amenity; "Distances" has a Unit.
CREATE TABLE HotelFacility (
    GTHotelId INT NOT NULL,
    SectionName VARCHAR(100) NOT NULL,
    FacilityName VARCHAR(200) NOT NULL,
    `Value` VARCHAR(100),
    Unit VARCHAR(20)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE HotelImage (
    GTHotelId INT NOT NULL,
    Caption VARCHAR(200),
    URL VARCHAR(500),
    URL1 VARCHAR(500),
    URL2 VARCHAR(500),
    URL3 VARCHAR(500),
    URL4 VARCHAR(500)
) DEFAULT CHARSET = utf8mb4;

-- A supplier's own hotel list, for hotels without static data. OtherImages is a comma list.
CREATE TABLE TempHotel (
    SourceId INT NOT NULL,
    HotelCode VARCHAR(50) NOT NULL,
    CountryCode VARCHAR(2),
    HotelName VARCHAR(200) NOT NULL,
    StarRating VARCHAR(5),
    Address VARCHAR(300),
    Description TEXT,
    PropertyType VARCHAR(100),
    Latitude VARCHAR(20),
    Longitude VARCHAR(20),
    HotelPicture VARCHAR(500),
    OtherImages TEXT,
    CheckInTime VARCHAR(20),
    CheckOutTime VARCHAR(20),
    PRIMARY KEY (SourceId, HotelCode)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE TempHotelFacility (
    SourceId INT NOT NULL,
    HotelCode VARCHAR(50) NOT NULL,
    SectionName VARCHAR(100) NOT NULL,
    FacilityName VARCHAR(200) NOT NULL,
    `Value` VARCHAR(100),
    Unit VARCHAR(20)
) DEFAULT CHARSET = utf8mb4;

CREATE TABLE Landmark (
    LandmarkId INT NOT NULL PRIMARY KEY,
    GTCityId INT NOT NULL,
    LandmarkName VARCHAR(200) NOT NULL,
    Latitude VARCHAR(20),
    Longitude VARCHAR(20)
) DEFAULT CHARSET = utf8mb4;

DELIMITER //

-- One hotel's codes at one supplier as ",code1,code2,"; NULL when it has none.
CREATE FUNCTION HotelCodes(pGTHotelId INT, pSourceId INT) RETURNS VARCHAR(1000) READS SQL DATA
BEGIN
    RETURN (SELECT CONCAT(',', GROUP_CONCAT(c.HotelCode ORDER BY c.HotelCode), ',')
            FROM HotelSupplierCode c WHERE c.GTHotelId = pGTHotelId AND c.SourceId = pSourceId);
END //

-- HotelCity.Load: the city row; then, for GTHotelId above 0, the hotel's codes per supplier
-- (no row otherwise). DestinationId is taken but does not narrow the city.
CREATE PROCEDURE GetHotelCity(GTCityId INT, DestinationId INT, GTHotelId INT)
BEGIN
    SELECT c.* FROM City c WHERE c.GTCityId = GTCityId;

    SELECT HotelCodes(h.GTHotelId, 5) AS ASAHC, HotelCodes(h.GTHotelId, 16) AS DOTWHC,
           HotelCodes(h.GTHotelId, 45) AS HotelsProHC, HotelCodes(h.GTHotelId, 1) AS LanvanoHC,
           HotelCodes(h.GTHotelId, 51) AS OlympiaHC, HotelCodes(h.GTHotelId, 63) AS RateHawkHC,
           HotelCodes(h.GTHotelId, 39) AS TotalStayHC, HotelCodes(h.GTHotelId, 27) AS WebbedsSunHotelsHC
    FROM Hotel h WHERE GTHotelId > 0 AND h.GTHotelId = GTHotelId;
END //

-- HotelCity.GetHotelList: the hotels of one city.
CREATE PROCEDURE GetHotelList(GTCityId INT)
BEGIN
    SELECT h.GTHotelId, h.HotelName, h.HotelAddress, h.StarRating, h.Latitude, h.Longitude
    FROM Hotel h WHERE h.GTCityId = GTCityId ORDER BY h.GTHotelId;
END //

-- HotelStaticData.GetHotelDetail: the hotels of the country, or without a country of the city,
-- with one column per supplier name (as the adapters pass it) holding ",code1,code2,".
CREATE PROCEDURE GetHotelDetail(CountryCode VARCHAR(2), GTCityId INT)
BEGIN
    SELECT h.GTHotelId, h.HotelName, h.HotelAddress, c.CityName, c.CountryName, h.PostCode,
           h.HotelPhone, h.HotelFax, h.HotelEmail, h.CheckInTime, h.CheckOutTime, h.Latitude,
           h.Longitude, h.StarRating, h.HotelPicture, t.HotelDescription, h.PropertyType,
           h.FacilityNames,
           HotelCodes(h.GTHotelId, 5) AS ASA, HotelCodes(h.GTHotelId, 16) AS DOTW,
           HotelCodes(h.GTHotelId, 1) AS Lanvano, HotelCodes(h.GTHotelId, 51) AS Olympia,
           HotelCodes(h.GTHotelId, 63) AS RateHawk, HotelCodes(h.GTHotelId, 49) AS Stuba,
           HotelCodes(h.GTHotelId, 48) AS TBO, HotelCodes(h.GTHotelId, 39) AS TotalStay,
           HotelCodes(h.GTHotelId, 27) AS SunHotels, HotelCodes(h.GTHotelId, 17) AS YouTravel,
           HotelCodes(h.GTHotelId, 45) AS HotelsPro
    FROM Hotel h
    JOIN City c ON c.GTCityId = h.GTCityId
    LEFT JOIN HotelText t ON t.GTHotelId = h.GTHotelId
    WHERE IF(IFNULL(CountryCode, '') <> '', c.CountryCode = CountryCode, c.GTCityId = GTCityId)
    ORDER BY h.GTHotelId;
END //

-- HotelStaticData.GetHotelDetailByGTHotelId: the hotel row, its texts, facilities and images.
CREATE PROCEDURE GetHotelDetailByGTHotelId(GTHotelId VARCHAR(20))
BEGIN
    SELECT h.GTHotelId, h.HotelName, h.HotelAddress, c.CityName, c.CountryName, h.PostCode,
           h.HotelPhone, h.HotelFax, h.HotelEmail, h.CheckInTime, h.CheckOutTime, h.Latitude,
           h.Longitude, h.StarRating
    FROM Hotel h JOIN City c ON c.GTCityId = h.GTCityId WHERE h.GTHotelId = GTHotelId;

    SELECT t.HotelDescription, t.LocationDescription, t.Facilities, t.RoomDescription,
           t.SportsEntertainment, t.Meals, t.Payment, t.Others
    FROM HotelText t WHERE t.GTHotelId = GTHotelId;

    SELECT f.SectionName, f.FacilityName, f.`Value`, f.Unit
    FROM HotelFacility f WHERE f.GTHotelId = GTHotelId;

    SELECT i.Caption, i.URL, i.URL1, i.URL2, i.URL3, i.URL4
    FROM HotelImage i WHERE i.GTHotelId = GTHotelId;
END //

-- HotelStaticData.GetTempHotelList: the supplier's own hotels, of the country when one is given.
CREATE PROCEDURE GetTempHotelList(SourceId INT, CountryCode VARCHAR(2))
BEGIN
    SELECT t.HotelCode, t.HotelName, t.StarRating, t.Address, t.Description, t.PropertyType,
           t.Latitude, t.Longitude, t.HotelPicture, t.OtherImages, t.CheckInTime, t.CheckOutTime
    FROM TempHotel t
    WHERE t.SourceId = SourceId AND (IFNULL(CountryCode, '') = '' OR t.CountryCode = CountryCode);
END //

-- HotelStaticData.GetTempHotelList_HotelWise: one of the supplier's own hotels, and its facilities.
CREATE PROCEDURE GetTempHotelList_HotelWise(SourceId INT, HotelCode VARCHAR(50))
BEGIN
    SELECT t.HotelCode, t.HotelName, t.StarRating, t.Address, t.Description, t.PropertyType,
           t.Latitude, t.Longitude, t.HotelPicture, t.OtherImages, t.CheckInTime, t.CheckOutTime
    FROM TempHotel t WHERE t.SourceId = SourceId AND t.HotelCode = HotelCode;

    SELECT f.SectionName, f.FacilityName, f.`Value`, f.Unit
    FROM TempHotelFacility f WHERE f.SourceId = SourceId AND f.HotelCode = HotelCode;
END //

-- CityDetail.GetCityDetail: the cities matching every given value; a 0, empty or NULL value
-- matches all. CityName matches from the start of the name.
CREATE PROCEDURE GetCityDetail(GTCityId INT, CountryCode VARCHAR(2), CityName VARCHAR(100))
BEGIN
    SELECT c.GTCityId, c.DestinationId, c.CityName, c.CountryCode, c.CountryName, c.Latitude,
           c.Longitude
    FROM City c
    WHERE (IFNULL(GTCityId, 0) = 0 OR c.GTCityId = GTCityId)
      AND (IFNULL(CountryCode, '') = '' OR c.CountryCode = CountryCode)
      AND (IFNULL(CityName, '') = '' OR c.CityName LIKE CONCAT(CityName, '%'))
    ORDER BY c.GTCityId;
END //

-- CityDetail.GetLandmarks
CREATE PROCEDURE GetLandmarks()
BEGIN
    SELECT l.LandmarkId, l.GTCityId, l.LandmarkName, l.Latitude, l.Longitude
    FROM Landmark l ORDER BY l.LandmarkId;
END //

-- SupplierList.GetSupplier
CREATE PROCEDURE GetSupplierList()
BEGIN
    SELECT s.SourceId, s.SupplierCode, s.SupplierName FROM Supplier s ORDER BY s.SupplierCode;
END //

DELIMITER ;
