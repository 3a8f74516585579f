/*
 * Defines the event codes whose names the logging helpers write as MethodName text, so a member's
 * name matters more than its number. Values 1 to 13 are general error, request and response codes.
 * Per-supplier blocks of Search, Price, Block, Book, HotelInformation and Cancel follow.
 * Unnumbered labels at the end take the next values after the last explicit member. Renaming a
 * member changes what is logged and what later substring lookups find.
 */
using System;

namespace Core
{
    /// <summary>
    /// Names are logged as MethodName text. InsertBookingLog matches them by substring, such as
    /// SearchRequest.
    /// </summary>
    public enum EventType
    {
        /// <summary>
        /// Serialize in Audit logs its own failures under this name, with an empty TraceId.
        /// </summary>
        Exception = 1,

        HandlerError = 2,

        CoordinatorError = 3,

        /// <summary>
        /// From 4 to 11, only the Search, Price and CheckRate request and response names contain
        /// the substrings InsertBookingLog searches for. Entries logged under these names fill the
        /// gateway slots of a booking record, and only when they were logged with status true.
        /// </summary>
        SearchRequest = 4,

        PriceRequest = 5,

        CheckRateRequest = 6,

        /// <summary>
        /// Book and Cancel codes have no slot in that lookup. The book messages reach
        /// InsertBookingLog as arguments instead.
        /// </summary>
        BookRequest = 7,

        CancelRequest = 8,

        SearchResponse = 9,

        PriceResponse = 10,

        CheckRateResponse = 11,

        BookResponse = 12,

        CancelResponse = 13,

        /// <summary>
        /// Per-supplier codes come in blocks of 15, with Search, Price, Block, Book,
        /// HotelInformation and Cancel at offsets 0 to 5 of each block.
        /// </summary>
        TouricoSearch = 51,
        /// <summary>
        /// The Tourico block stops at offset 4, so no member holds 56.
        /// </summary>
        TouricoPrice = 52,
        TouricoBlock = 53,
        TouricoBook = 54,
        TouricoHotelInformation = 55,

        /// <summary>
        /// Travco starts at 66, which is 51 plus 15. It is the first block that uses all six
        /// offsets.
        /// </summary>
        TravcoSearch = 66,
        TravcoPrice = 67,
        TravcoBlock = 68,
        TravcoBook = 69,
        TravcoHotelInformation = 70,
        TravcoCancel = 71,

        TotalStaySearch = 81,
        TotalStayPrice = 82,
        TotalStayBlock = 83,
        TotalStayBook = 84,
        TotalStayHotelInformation = 85,
        TotalStayCancel = 86,

        GTASearch = 96,
        GTAPrice = 97,
        GTABlock = 98,
        GTABook = 99,
        GTAHotelInformation = 100,
        GTACancel = 101,

        HotelbedsSearch = 111,
        HotelbedsPrice = 112,
        HotelbedsBlock = 113,
        HotelbedsBook = 114,
        HotelbedsHotelInformation = 115,
        HotelbedsCancel = 116,

        W2MSearch = 126,
        W2MPrice = 127,
        W2MBlock = 128,
        W2MBook = 129,
        W2MHotelInformation = 130,
        W2MCancel = 131,

        YouTravelSearch = 141,
        YouTravelPrice = 142,
        YouTravelBlock = 143,
        YouTravelBook = 144,
        YouTravelHotelInformation = 145,
        YouTravelCancel = 146,

        AbreuSearch = 156,
        AbreuPrice = 157,
        AbreuBlock = 158,
        AbreuBook = 159,
        AbreuHotelInformation = 160,
        AbreuCancel = 161,

        BedsOnlineSearch = 171,
        BedsOnlinePrice = 172,
        BedsOnlineBlock = 173,
        BedsOnlineBook = 174,
        BedsOnlineHotelInformation = 175,
        BedsOnlineCancel = 176,

        BookABedSearch = 186,
        BookABedPrice = 187,
        BookABedBlock = 188,
        BookABedBook = 189,
        BookABedHotelInformation = 190,
        BookABedCancel = 191,

        FitRuumsSearch = 201,
        FitRuumsPrice = 202,
        FitRuumsBlock = 203,
        FitRuumsBook = 204,
        FitRuumsHotelInformation = 205,
        FitRuumsCancel = 206,

        LanvanoSearch = 216,
        LanvanoPrice = 217,
        LanvanoBlock = 218,
        LanvanoBook = 219,
        LanvanoHotelInformation = 220,
        LanvanoCancel = 221,

        MgBedBankSearch = 231,
        MgBedBankPrice = 232,
        MgBedBankBlock = 233,
        MgBedBankBook = 234,
        MgBedBankHotelInformation = 235,
        MgBedBankCancel = 236,

        SerhsTourismSearch = 246,
        SerhsTourismPrice = 247,
        SerhsTourismBlock = 248,
        SerhsTourismBook = 249,
        SerhsTourismHotelInformation = 250,
        SerhsTourismCancel = 251,

        TravellandaSearch = 261,
        TravellandaPrice = 262,
        TravellandaBlock = 263,
        TravellandaBook = 264,
        TravellandaHotelInformation = 265,
        TravellandaCancel = 266,

        JacTravelSearch = 276,
        JacTravelPrice = 277,
        JacTravelBlock = 278,
        JacTravelBook = 279,
        JacTravelHotelInformation = 280,
        JacTravelCancel = 281,

        WHLSearch = 291,
        WHLPrice = 292,
        WHLBlock = 293,
        WHLBook = 294,
        WHLHotelInformation = 295,
        WHLCancel = 296,

        DOTWSearch = 306,
        DOTWPrice = 307,
        DOTWBlock = 308,
        DOTWBook = 309,
        DOTWHotelInformation = 310,
        DOTWCancel = 311,

        /// <summary>
        /// ExtraNetSearch is 331, while the rest of this block runs 322 to 326.
        /// </summary>
        ExtraNetSearch = 331,
        /// <summary>
        /// Offset 0 of this block would be 321, which no member uses. ExtraNetSearch at 331 lies in
        /// the gap before HotelsPro at 336, so it collides with no other member.
        /// </summary>
        ExtraNetPrice = 322,
        ExtraNetBlock = 323,
        ExtraNetBook = 324,
        ExtraNetHotelInformation = 325,
        ExtraNetCancel = 326,



        HotelsProSearch = 336,
        HotelsProPrice = 337,
        HotelsProBlock = 338,
        HotelsProBook = 339,
        HotelsProHotelInformation = 340,
        HotelsProCancel = 341,

        WorldwideDMCSearch = 351,
        WorldwideDMCPrice = 352,
        WorldwideDMCBlock = 353,
        WorldwideDMCBook = 354,
        WorldwideDMCHotelInformation = 355,
        WorldwideDMCCancel = 356,

        ASASearch = 366,
        ASAPrice = 367,
        ASABlock = 368,
        ASABook = 369,
        ASAHotelInformation = 370,
        ASACancel = 371,

        TBOSearch = 381,
        TBOPrice = 382,
        TBOBlock = 383,
        TBOBook = 384,
        TBOHotelInformation = 385,
        TBOCancel = 386,

        STUBASearch = 396,
        STUBAPrice = 397,
        STUBABlock = 398,
        STUBABook = 399,
        STUBAHotelInformation = 400,
        STUBACancel = 401,

        IllusionsSearch = 411,
        IllusionsPrice = 412,
        IllusionsBlock = 413,
        IllusionsBook = 414,
        IllusionsHotelInformation = 415,
        IllusionsCancel = 416,

        OlympiaSearch = 426,
        OlympiaPrice = 427,
        OlympiaBlock = 428,
        OlympiaBook = 429,
        OlympiaHotelInformation = 430,
        OlympiaCancel = 431,

        AceRoomsSearch = 441,
        AceRoomsPrice = 442,
        AceRoomsBlock = 443,
        AceRoomsBook = 444,
        AceRoomsHotelInformation = 445,
        AceRoomsCancel = 446,

        RTSSearch = 456,
        RTSPrice = 457,
        RTSBlock = 458,
        RTSBook = 459,
        RTSHotelInformation = 460,
        RTSCancel = 461,

        MagicRoomsSearch = 471,
        MagicRoomsPrice = 472,
        MagicRoomsBlock = 473,
        MagicRoomsBook = 474,
        MagicRoomsHotelInformation = 475,
        MagicRoomsCancel = 476,


        RateHawkSearch = 486,
        RateHawkPrice = 487,
        RateHawkBlock = 488,
        RateHawkBook = 489,
        RateHawkHotelInformation = 490,
        RateHawkCancel = 491,

        WebBedsSearch = 501,
        WebBedsPrice = 502,
        WebBedsBlock = 503,
        WebBedsBook = 504,
        WebBedsHotelInformation = 505,
        WebBedsCancel = 506,

        AkbarTravelSearch = 516,
        AkbarTravelPrice = 517,
        AkbarTravelBlock = 518,
        AkbarTravelBook = 519,
        AkbarTravelHotelInformation = 520,
        AkbarTravelCancel = 521,

        /// <summary>
        /// Restel starts at 546, not 531, so 531 to 536 are unused.
        /// </summary>
        RestelSearch = 546,
        RestelPrice = 547,
        RestelBlock = 548,
        RestelBook = 549,
        RestelHotelInformation = 550,
        RestelCancel = 551,

        GoGlobalTravelSearch = 576,
        GoGlobalTravelPrice = 577,
        GoGlobalTravelBlock = 578,
        GoGlobalTravelBook = 579,
        GoGlobalTravelHotelInformation = 580,
        GoGlobalTravelCancel = 581,

        PaximumSearch = 621,
        PaximumPrice = 622,
        PaximumBlock = 623,
        PaximumBook = 624,
        PaximumHotelInformation = 625,
        PaximumCancel = 626,

        LantenixSearch = 636,
        LantenixPrice = 637,
        LantenixBlock = 638,
        LantenixBook = 639,
        LantenixHotelInformation = 640,
        LantenixCancel = 641,

        /// <summary>
        /// This block is numbered out of order, between Restel and GoGlobalTravel.
        /// </summary>
        InfiniteSearch = 561,
        /// <summary>
        /// With Infinite at 561, declaration order no longer follows numeric order from here on.
        /// Neighbouring lines do not show a member's value.
        /// </summary>
        InfinitePrice = 562,
        InfiniteBlock = 563,
        InfiniteBook = 564,
        InfiniteHotelInformation = 565,
        InfiniteCancel = 566,


        /// <summary>
        /// Yalago at 606 leaves 591 to 596 unused, between GoGlobalTravel at 576 and Yalago.
        /// </summary>
        YalagoSearch = 606,
        YalagoPrice = 607,
        YalagoBlock = 608,
        YalagoBook = 609,
        YalagoHotelInformation = 610,
        YalagoCancel = 611,


        /// <summary>
        /// WebbedsSunHotelsCancel at 656 is the highest explicit value, and the labels below count
        /// on from it.
        /// </summary>
        WebbedsSunHotelsSearch = 651,
        WebbedsSunHotelsPrice = 652,
        WebbedsSunHotelsBlock = 653,
        WebbedsSunHotelsBook = 654,
        WebbedsSunHotelsHotelInformation = 655,
        WebbedsSunHotelsCancel = 656,

        // Log labels of the supplier adapters; only their names are written.
        Search,
        /// <summary>
        /// Search takes 657 and each later label takes one more, so RoomBook is 658 and CheckRate
        /// is 683. None of these collides with an explicit code. Inserting a label partway down
        /// shifts the number of every later label, but leaves the logged names unchanged.
        /// </summary>
        RoomBook,
        Booking,
        Cancel,
        Pricing,
        CheckRates,
        Book,
        /// <summary>
        /// SearchRQHotel does not contain "SearchRequest", so entries logged under it never fill
        /// InsertBookingLog's search slots.
        /// </summary>
        SearchRQHotel,
        /// <summary>
        /// PriceRQ likewise lacks "PriceRequest", and PriceRQRS below lacks both price substrings.
        /// Their entries are therefore ignored when a booking record is built.
        /// </summary>
        PriceRQ,
        HotelSearch,
        Room,
        SearchRQRS,
        PriceRQRS,
        HotelBook,
        CancelRQRS,
        PreBook,
        SearchAndPricing,
        HotelBooking,
        HotelCancel,
        HotelPrice,
        /// <summary>
        /// HotelCheckRates contains neither "CheckRateRequest" nor "CheckRateResponse", so the
        /// booking record's check-rate slots stay empty for entries logged under it.
        /// </summary>
        HotelCheckRates,
        HotelBookingCancel,
        HotelAvailSearch,
        CancelBook,
        HotelPreBook,
        RoomInfo,
        /// <summary>
        /// CheckRate and CheckRates are separate members whose names differ only by the final
        /// letter. Each logs its own exact name.
        /// </summary>
        CheckRate,

    }
}
