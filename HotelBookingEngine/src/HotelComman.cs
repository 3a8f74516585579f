using System;
using System.Linq;
using System.ServiceModel;
using System.Xml.Serialization;

namespace HotelBookingEngine
{
    #region Hotel Enums
    
    /// <summary>
    /// Each member carries a supplier's short code and its numeric id; HotelSource maps its names
    /// onto these values, so changing a number here also changes the matching HotelSource member.
    /// </summary>
    public enum HotelSource1
    {
        /// <summary>
        /// The numbers have gaps and are not in order; they are fixed ids, so new codes must take
        /// an unused value rather than the next in sequence.
        /// </summary>
        MIK = 1,//Lanvano
        WHL = 4,//WHL
        ASA = 5,//Any
        ABR = 6,//Abreu
        TRV = 7,//TravCo
        HBS = 8,//Hotelbeds
        LAN = 12,//Travellanda
        BAB = 13,//bookabed
        WWD = 14,//webbeds
        W2M = 15,//W2M
        DOW = 16,//DOTW
        UTR = 17,//UTR
        EXT = 26,//ExtraNet
        WBS = 27,//Sunhotels
        RST = 34,//RestelDirectConnect
        TOT = 39,//TotalStay
        SER = 40,//SerhsTourism
        PRO = 45,//HotelsPro
        TBO = 48,//TBO
        STU = 49,//Stuba
        ILL = 50,//Illusions
        OLM = 51,//Olympia
        ACE = 54,//AceRooms
        RTS = 56,//Rtsnetwork
        MGR = 57,//MagicRooms
        RHK = 63,//RateHawk
        WBD = 69,//Webbeds-No hotel Text
        AKT = 70,//AKTravel
        INF = 75,//Infinitiy team
        /// <summary>
        /// DRN sits out of numeric order between 75 and 83, so scan the whole list before picking a
        /// new id to avoid a duplicate value.
        /// </summary>
        DRN = 93,//Lantenix

        GGT = 83,//GoGlobalTravel
        YAL = 89 ,//Indo super Vocher
        PXM = 84,//Paximum
        
    }

    
    /// <summary>
    /// Source from where the hotels are fetched.
    /// </summary>
    public enum HotelSource
    {
        /// <summary>
        /// Zero is the default for an unassigned field or a missing serialized value, so NotSet
        /// marks a source that was never chosen.
        /// </summary>
        NotSet = 0 ,

        /// <summary>
        /// Members tied to HotelSource1 share its numbers, so a cast between the two enums keeps
        /// the same supplier; members given literal numbers have no short code there.
        /// </summary>
        Lanvano = HotelSource1.MIK,//Lanvano
        /// <summary>
        /// Literal ids such as 2, 3, 10, 30, 35 and 41 must stay clear of every HotelSource1 value,
        /// or two sources would share one number.
        /// </summary>
        Tourico = 2,
        JacTravel = 3,
        WHL = HotelSource1.WHL,
        ASA = HotelSource1.ASA,//Any

        Abreu = HotelSource1.ABR,//Abreu
        TravCo = HotelSource1.TRV,//TravCo
        HotelBeds = HotelSource1.HBS,//Hotelbeds
        BedsOnline = 10,
        Travellanda=HotelSource1.LAN,//Travellanda
        BookABed = HotelSource1.BAB,//bookabed
        WWDMC = HotelSource1.WWD,//webbeds
        W2M = HotelSource1.W2M,//W2M
        DOTW = HotelSource1.DOW,//DOTW
        YouTravel = HotelSource1.UTR, //UTR
        

        ExtraNet = HotelSource1.EXT,//ExtraNet
        WebbedsSunHotels = HotelSource1.WBS, //Sunhotels
        MgBedBank = 30,
        
        Restel=HotelSource1.RST,//RestelDirectConnect
        GTA = 35,

        
        TotalStay = HotelSource1.TOT, //TotalStay
        SerhsTourism = HotelSource1.SER //SerhsTourism
        ,FitRuums = 41
        ,HotelsPro = HotelSource1.PRO//HotelsPro
        ,TBO = HotelSource1.TBO//TBO
        ,Stuba = HotelSource1.STU//Stuba
        ,Illusions = HotelSource1.ILL//Illusions
        ,Olympia = HotelSource1.OLM//Olympia
        ,AceRooms = HotelSource1.ACE//AceRooms
        ,RTS = HotelSource1.RTS//Rtsnetwork
        ,MagicRooms = HotelSource1.MGR//MagicRooms
        ,RateHawk = HotelSource1.RHK//RateHawk
        ,WebBeds = HotelSource1.WBD//Webbeds-No hotel Text
        ,AkbarTravel = HotelSource1.AKT//AKTravel

        ,Infinite = HotelSource1.INF//Infinitiy team
                              ,Lantenix = HotelSource1.DRN//Lantenix
                           
        ,GoGlobalTravel = HotelSource1.GGT//GoGlobalTravel
        ,Yalago = HotelSource1.YAL//Indo super Vocher
        ,Paximum = HotelSource1.PXM//Paximum
       
    }
    #endregion

    #region MealType
    /// <summary>
    /// Type of Meal (isRoomOnly =false) B&amp;B, HalfBoard etc
    /// </summary>
    public enum MealType
    {
        /// <summary>
        /// All Meals Included((1): Breakfast (2): Lunch (3): Dinner (5): Snacks, Beverages, Unspecified number of drinks, Meals are Complementary (free of charge), Non-Alcoholic Premium Beverage Package, BBQ, Buffet at times, Local Beverages, 
        /// </summary>
        AVML, //AL
        /// <summary>
        /// Bed and Breakfast(1): Breakfast, Bed and Breakfast Plus
        /// </summary>
        BBML, //BB
        /// <summary>
        /// BreakfastLunch(1): Breakfast (2): Lunch
        /// </summary>
        BLML, //BL+
        /// <summary>
        /// Children Eat Free(9): Self catering
        /// </summary>
        CHML, //CH
        /// <summary>
        /// Dinner, Bed and Breakfast (1): Breakfast (3): Dinner
        /// </summary>
        DBML, //DB
        /// <summary>
        /// Full Board(1): Breakfast (2): Lunch (3): Dinner
        /// </summary>
        FPML, //FB
        /// <summary>
        /// Self catering(9): Self catering
        /// </summary>
        GFML, //GS
        /// <summary>
        /// Half Board(1): Breakfast (3): Dinner
        /// </summary>
        HFML, //HB
        /// <summary>
        /// Standard meals available(1): Breakfast (2): Lunch (3): Dinner
        /// </summary>
        HNML, //HN+
        /// <summary>
        /// Kitchen, Room with cooking facilities(9): Self catering
        /// </summary>
        KSML, //KS
        /// <summary>
        /// Lunch(1): Breakfast (2): Lunch
        /// </summary>
        LCML, //LB
        /// <summary>
        /// Includes local alcoholic/non-alcoholic beverages with meals(1): Breakfast (2): Lunch (3): Dinner (4): Drinks
        /// </summary>
        LFML, //LB+
        /// <summary>
        /// local alcoholic/non-alcoholic beverages without meals(4): Drinks
        /// </summary>
        LPML,
        /// <summary>
        /// Half Board Light(1): Breakfast (3): Dinner
        /// </summary>
        LSML, //HB
        /// <summary>
        /// American Plan(1): Breakfast (2): Lunch (3): Dinner
        /// </summary>
        MOML, //MEALS
        /// <summary>
        /// Nightly Bed and Breakfast(1): Breakfast
        /// </summary>
        NLML, //NL
        /// <summary>
        /// Room Only(9): Self catering
        /// </summary>
        ORML, //RO
        /// <summary>
        /// All Inclusive(1): Breakfast (2): Lunch (3): Dinner (4): Drinks (5): Snacks, Beverages, Unspecified number of drinks, Meals are Complementary (free of charge), Non-Alcoholic Premium Beverage Package, BBQ, Buffet at times, Local Beverages
        /// </summary>
        PRML,
        /// <summary>
        /// Full BoardPlus(1): Breakfast (2): Lunch (3): Dinner (4): Drinks
        /// </summary>
        RVML, //RV
        /// <summary>
        /// Snack (Typically Sandwich type)(6): Snack (Typically Sandwich type)
        /// </summary>
        SFML, //SF
        /// <summary>
        /// Special Meals Please(9): Self catering
        /// </summary>
        SPML, //SP
        /// <summary>
        /// Vegetarian Meals Available(9): Self catering
        /// </summary>
        VGML, //VG
        /// <summary>
        /// Very Light(1): Breakfast
        /// </summary>
        VLML, //VL
        /// <summary>
        /// Room Plus(9): Self catering
        /// </summary>
        RGML, //RG
    }
    #endregion

    #region Items ChoiceType
    /// <summary>
    /// Items choice type 
    /// </summary>
    public enum ItemsChoiceType
    {
        /// <summary>
        /// No explicit values are given, so these members number 0 to 3 in declaration order;
        /// inserting a member shifts every later one.
        /// </summary>
        Image,
        ListItem,
        Text,
        URL
    }
    #endregion

    
    #region IHotel interface contract
    /// <summary>
    /// WCF exposes only members marked OperationContract; any new interface method needs the
    /// attribute to be callable by clients.
    /// </summary>
    [ServiceContract]
    public interface IHotel
    {
        /// <summary>
        /// Because response is passed by ref, the caller's object is sent to the service and the
        /// service's version is sent back over the wire, so a client can pass a prepared response
        /// and receive the filled-in result.
        /// </summary>
        [OperationContract]
        void Search(HotelSearchRQ pSearchRequest, ref HotelSearchRS response);
    }
    #endregion
    
}
