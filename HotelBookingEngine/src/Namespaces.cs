// Namespaces that the request and entity files import and that hold nothing of their own.
namespace Technology.Data { }
namespace HotelBookingEngine.Utilities { }
