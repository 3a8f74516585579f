"""Stand-in for Lantenix's SOAP 1.1 web service (service_v4.asmx on its api host and
Service_V4_NoCache.asmx on its valuation host), as read by HotelSources/Lantenix/src/Lantenix.cs:
search, live price with cancellation terms, booking and its confirmation, file details,
cancellation charges and cancellation. Operation elements and results are in the travelcontrol
namespace, file and cancel-code parts in the dtcws namespace."""
import xml.etree.ElementTree as ET
from datetime import date, datetime

import common

PATH = 'lantenix'
CODE = 'DRN'
TC = 'http://travelcontrol.softexsw.us/'
DT = 'http://dtcws.softexsw.us'


def envelope(method, result):
    return ('<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/" '
            'xmlns:xsi="http://www.w3.org/2001/XMLSchema-instance" xmlns:xsd="http://www.w3.org/2001/XMLSchema">'
            '<soap:Body><%sResponse xmlns="%s"><%sResult>%s</%sResult></%sResponse></soap:Body></soap:Envelope>'
            % (method, TC, method, result, method, method))


def fault(text):
    return (500, 'text/xml; charset=utf-8',
            '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body><soap:Fault>'
            '<faultcode>soap:Server</faultcode><faultstring>Internal Error: %s</faultstring></soap:Fault>'
            '</soap:Body></soap:Envelope>' % text)


def day(text):
    return datetime.strptime(text.strip(), '%d/%m/%Y').date()


def slash(d):
    return d.strftime('%Y/%m/%d')


def stay(op):
    """Check-in, nights and number of rooms (one AdultPax per room) of a request."""
    check_in, check_out = day(op.findtext('{%s}FromDate' % TC)), day(op.findtext('{%s}ToDate' % TC))
    return check_in, (check_out - check_in).days, max(1, len(op.findall('{%s}AdultPax' % TC)))


def search(op):
    check_in, nights, rooms = stay(op)
    hotels, rates = '', ''
    for h in common.hotels_in(op.findtext('{%s}CityID' % TC)):
        code = common.code_of(h)
        hotels += '<Hotels><HotelID>%s</HotelID><Name>%s</Name><LargeImgLink /></Hotels>' % (code, h['HotelName'])
        for i, o in enumerate(common.offers(CODE, h, check_in, nights, rooms)):
            rates += ('<AccRates><Serial>%s%d</Serial><Hotel>%s</Hotel><RoomType>%d</RoomType><MealPlan>%s</MealPlan>'
                      '<RatePerNight>%.2f</RatePerNight><RatePerStay>%.2f</RatePerStay><RequestID>%s</RequestID></AccRates>'
                      % (code, i + 1, code, i + 1, o['MealCode'], o['Nightly'] * rooms, o['Total'], code))
    return '<D>%s%s</D>' % (hotels, rates)


def price(op):
    check_in, nights, rooms = stay(op)
    h = common.hotel(op.findtext('{%s}HotelID' % TC))
    if h is None:
        return '<D />'
    code, today = common.code_of(h), date.today()
    d = '<Hotels><HotelID>%s</HotelID><Name>%s</Name></Hotels>' % (code, h['HotelName'])
    for i, o in enumerate(common.offers(CODE, h, check_in, nights, rooms)):
        serial = '%s%d' % (code, i + 1)
        d += '<RoomTypes><RoomTypeID>%d</RoomTypeID><RoomTypeName>%s</RoomTypeName></RoomTypes>' % (i + 1, o['RoomName'])
        d += '<AccRates><Serial>%s</Serial><Hotel>%s</Hotel><RequestID>%s</RequestID></AccRates>' % (serial, code, code)
        d += ('<Analysis><Acc_Serial>%s</Acc_Serial><Hotel>%s</Hotel><RoomType>%d</RoomType><MealPlan>%s</MealPlan>'
              '<Price>%.2f</Price></Analysis>' % (serial, code, i + 1, o['MealCode'], o['Total']))
        free_until = max(o['FreeUntil'], today)
        d += ('<Cancellation><Acc_Serial>%s</Acc_Serial><FromDate>%s</FromDate><ToDate>%s</ToDate><Amount>0</Amount>'
              '<AmountType>Percentage</AmountType></Cancellation>' % (serial, slash(today), slash(free_until)))
        d += ('<Cancellation><Acc_Serial>%s</Acc_Serial><FromDate>%s</FromDate><ToDate>%s</ToDate><Amount>100</Amount>'
              '<AmountType>Percentage</AmountType></Cancellation>'
              % (serial, slash(date.fromordinal(free_until.toordinal() + 1)), slash(check_in)))
    return '<D>%s</D>' % d


def submit(op):
    """Books the priced rooms (serials) of the hotel for the stay; None when any was not offered."""
    check_in, nights, rooms = stay(op)
    h = common.hotel(op.findtext('{%s}RequestID' % TC))
    offered = ['%s%d' % (common.code_of(h), i + 1) for i in range(len(common.INVENTORY['rooms']))] if h else []
    serials = [s.text for s in op.iter('{%s}Acc_Serial' % DT)]
    if not serials or any(s not in offered for s in serials) or check_in < date.today() or nights < 1:
        return None
    serial = serials[0]
    reference = common.book(CODE, {'hotel': op.findtext('{%s}RequestID' % TC), 'serial': serial, 'check_in': str(check_in),
                                   'nights': nights, 'agent_ref': op.findtext('{%s}AgentRef' % TC)})
    return '<Booking_Accommodation_Result><FileID>%s</FileID></Booking_Accommodation_Result>' % reference


def handle(req):
    root = ET.fromstring(req.body.encode('utf-8'))
    op = next(iter(root.find('{http://schemas.xmlsoap.org/soap/envelope/}Body')))
    method = op.tag.split('}')[-1]
    if not (common.credentials_ok(CODE, op.findtext('{%s}UserName' % TC), op.findtext('{%s}Password' % TC))
            and '^'.join(op.findtext('{%s}%s' % (TC, n)) or '' for n in ('SecStr', 'AccountName', 'AgentID')) == common.misc_field(CODE)):
        return fault('invalid login')
    file_id = op.findtext('{%s}FileID' % TC)
    booking = common.BOOKINGS.get(file_id or '')
    if method == 'CheckAvailability_ViaPropertiesIds_WithFullResponseControl':
        result = search(op)
    elif method == 'CheckAvailabilityWithCancellation_NoCache_LiveCalculation':
        result = price(op)
    elif method == 'SubmitBooking_Accomodation':
        result = submit(op)
        if result is None:
            return fault('hotel, room or dates not available')
    elif method == 'GetHotelsConfirmationDetails_ViaFileID':
        result = '<File><D><IsConfirmed>%d</IsConfirmed></D></File>' % (booking is not None and booking['status'] == 'Confirmed')
    elif method == 'GetFileDetails' and booking is not None:
        result = ('<File xmlns="%s"><Services><ServiceInfo><Serial>%s</Serial></ServiceInfo></Services></File>'
                  % (DT, booking['serial']))
    elif method == 'CheckHotelCancellationCharges' and booking is not None:
        result = '<CancelCode xmlns="%s">CX%s</CancelCode>' % (DT, file_id)
    elif method == 'CancelHotelReservation':
        result = 'Success' if common.cancel(CODE, file_id) else 'Failed'
    else:
        return fault('unknown file or method ' + method)
    return 200, 'text/xml; charset=utf-8', envelope(method, result)
