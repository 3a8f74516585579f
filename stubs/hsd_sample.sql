-- Sample data for the stand-in HSD database (MariaDB, schema in Core/sql/HSD.sql), which
-- stands in for the real static hotel database. Same cities and hotels as stubs/inventory.json:
-- every supplier's code of a city is its CityCode, every supplier's code of a hotel its GTHotelId.
-- Load after HSD.sql: mariadb HSD < hsd_sample.sql

INSERT INTO Supplier (SourceId, SupplierCode, SupplierName) VALUES
    (5, 'ASA', 'ASA'),
    (93, 'DRN', 'Lantenix'),
    (16, 'DOW', 'DOTW'),
    (45, 'PRO', 'HotelsPro'),
    (1, 'MIK', 'Lanvano'),
    (51, 'OLM', 'Olympia'),
    (63, 'RHK', 'RateHawk'),
    (49, 'STU', 'Stuba'),
    (48, 'TBO', 'TBO'),
    (39, 'TOT', 'TotalStay'),
    (27, 'WBS', 'WebbedsSunHotels'),
    (17, 'UTR', 'YouTravel');

INSERT INTO City (GTCityId, DestinationId, CityName, CountryCode, CountryName, Latitude, Longitude,
    ASACode, LantenixCode, DOTWCode, HotelsProCode, LanvanoCode, OlympiaCode, RateHawkCode,
    StubaCode, TBOCode, TotalStayCode, WebbedsSunHotelsCode, YouTravelCode) VALUES
    (1, 0, 'Dubai', 'AE', 'United Arab Emirates', '25.2048', '55.2708',
     '11', '11', '11', '11', '11', '11', '11', '11', '11', '11', '11', '11'),
    (2, 0, 'London', 'GB', 'United Kingdom', '51.5074', '-0.1278',
     '12', '12', '12', '12', '12', '12', '12', '12', '12', '12', '12', '12'),
    -- A city whose code at each supplier lists two of its areas: Dubai's and one with no hotels.
    (3, 0, 'Deira', 'AE', 'United Arab Emirates', '25.2711', '55.3075',
     '11,13', '11,13', '11,13', '11,13', '11,13', '11,13', '11,13', '11,13', '11,13', '11,13', '11,13', '11,13');

INSERT INTO Hotel (GTHotelId, GTCityId, HotelName, HotelAddress, PostCode, HotelPhone, HotelFax,
    HotelEmail, CheckInTime, CheckOutTime, Latitude, Longitude, StarRating, HotelPicture,
    PropertyType, FacilityNames) VALUES
    (1001, 1, 'Palm Shore Hotel', '1 Palm Road, Dubai', '00001', '+971 4 100 1001', '+971 4 100 1000',
     'stay@palmshore.example', '14:00', '12:00', '25.1124', '55.1390', '5',
     'https://images.example/1001/main.jpg', 'Hotel', 'Swimming pool,Restaurant,Air conditioning'),
    (1002, 1, 'Creek View Inn', '22 Creek Street, Dubai', '00002', '+971 4 100 1002', NULL,
     'stay@creekview.example', '14:00', '11:00', '25.2637', '55.3095', '3',
     'https://images.example/1002/main.jpg', 'Hotel', 'Restaurant,Air conditioning'),
    (1003, 1, 'Desert Rose Suites', '9 Sand Avenue, Dubai', '00003', '+971 4 100 1003', NULL,
     'stay@desertrose.example', '15:00', '12:00', '25.0772', '55.1398', '4',
     'https://images.example/1003/main.jpg', 'Aparthotel', 'Swimming pool,Kitchenette,Air conditioning'),
    (2001, 2, 'Thames Bridge Hotel', '5 River Walk, London', 'SE1 9AA', '+44 20 7100 2001', NULL,
     'stay@thamesbridge.example', '15:00', '11:00', '51.5055', '-0.0865', '4',
     'https://images.example/2001/main.jpg', 'Hotel', 'Restaurant,Bar,Wi-Fi'),
    (2002, 2, 'Camden Lodge', '40 Camden Road, London', 'NW1 9DP', '+44 20 7100 2002', NULL,
     'stay@camdenlodge.example', '14:00', '10:00', '51.5420', '-0.1390', '3',
     'https://images.example/2002/main.jpg', 'Guest house', 'Wi-Fi');

-- Every supplier knows every hotel by its GTHotelId.
INSERT INTO HotelSupplierCode (GTHotelId, SourceId, HotelCode)
    SELECT h.GTHotelId, s.SourceId, h.GTHotelId FROM Hotel h CROSS JOIN Supplier s;

INSERT INTO HotelText (GTHotelId, HotelDescription, LocationDescription, Facilities, RoomDescription, Meals) VALUES
    (1001, 'A beach hotel on the Palm.', 'On the beach, 20 minutes from the airport.', 'Pool, spa and two restaurants.', 'Sea-view rooms with balcony.', 'Breakfast buffet.'),
    (1002, 'A small inn by Dubai Creek.', 'In Deira, near the old souks.', 'Restaurant.', 'Compact rooms.', NULL),
    (1003, 'Suites with kitchenettes.', 'Near the marina.', 'Pool and gym.', 'One- and two-bedroom suites.', NULL),
    (2001, 'A riverside hotel on the South Bank.', 'Next to London Bridge station.', 'Restaurant and bar.', 'River-view rooms.', 'Full English breakfast.'),
    (2002, 'A guest house in Camden Town.', 'Five minutes from Camden Market.', 'Lounge.', 'Simple rooms.', NULL);

INSERT INTO HotelFacility (GTHotelId, SectionName, FacilityName, `Value`, Unit)
    SELECT h.GTHotelId, f.SectionName, f.FacilityName, f.`Value`, f.Unit FROM Hotel h CROSS JOIN (
        SELECT 'Room facilities' AS SectionName, 'Air conditioning' AS FacilityName, 'true' AS `Value`, NULL AS Unit
        UNION ALL SELECT 'Room facilities', 'Internet access', 'true', NULL
        UNION ALL SELECT 'Hotel facilities', 'Restaurant', 'true', NULL
        UNION ALL SELECT 'Distances', 'City centre', '2', 'km') f;

INSERT INTO HotelImage (GTHotelId, Caption, URL, URL1, URL2, URL3, URL4)
    SELECT h.GTHotelId, 'Exterior', h.HotelPicture, NULL, NULL, NULL, NULL FROM Hotel h
    UNION ALL
    SELECT h.GTHotelId, 'Room', CONCAT('https://images.example/', h.GTHotelId, '/room.jpg'), NULL, NULL, NULL, NULL FROM Hotel h;

-- The own hotel lists of the suppliers whose adapters read them: DOTW (16), WebbedsSunHotels (27),
-- RateHawk (63) and Lantenix (93).
INSERT INTO TempHotel (SourceId, HotelCode, CountryCode, HotelName, StarRating, Address, Description,
    PropertyType, Latitude, Longitude, HotelPicture, OtherImages, CheckInTime, CheckOutTime)
    SELECT s.SourceId, h.GTHotelId, c.CountryCode, h.HotelName, h.StarRating, h.HotelAddress,
           t.HotelDescription, h.PropertyType, h.Latitude, h.Longitude, h.HotelPicture,
           CONCAT(h.HotelPicture, ',https://images.example/', h.GTHotelId, '/room.jpg'),
           h.CheckInTime, h.CheckOutTime
    FROM Hotel h JOIN City c ON c.GTCityId = h.GTCityId LEFT JOIN HotelText t ON t.GTHotelId = h.GTHotelId
    CROSS JOIN Supplier s WHERE s.SourceId IN (16, 27, 63, 93);

INSERT INTO TempHotelFacility (SourceId, HotelCode, SectionName, FacilityName, `Value`, Unit)
    SELECT t.SourceId, t.HotelCode, f.SectionName, f.FacilityName, f.`Value`, f.Unit
    FROM TempHotel t JOIN HotelFacility f ON f.GTHotelId = t.HotelCode;

INSERT INTO Landmark (LandmarkId, GTCityId, LandmarkName, Latitude, Longitude) VALUES
    (1, 1, 'Burj Khalifa', '25.1972', '55.2744'),
    (2, 1, 'Dubai Mall', '25.1985', '55.2796'),
    (3, 1, 'Dubai Creek', '25.2637', '55.3095'),
    (4, 2, 'Tower of London', '51.5081', '-0.0759'),
    (5, 2, 'British Museum', '51.5194', '-0.1270'),
    (6, 2, 'Camden Market', '51.5414', '-0.1460');
