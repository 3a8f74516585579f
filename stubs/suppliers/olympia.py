"""Stand-in for Olympia's OTA2014Compact interface (NewAvailabilityServlet/<op>/OTA2014Compact), as read
by HotelSources/Olympia/src/Olympia.cs: hotelavail (OTA_HotelAvailRQ), hotelres (OTA_HotelResRQ, by its
Transaction: PreBooking checks the rate, Booking books) and hotelcancel (OTA_CancelRQ). Requests come
in a SOAP 1.1 envelope with a wsse:Security header; answers are bare OTA roots."""
import xml.etree.ElementTree as ET
from datetime import timedelta

import common

PATH = 'olympia'
CODE = 'OLM'
NS = 'http://parsec.es/hotelapi/OTA2014Compact'
WSSE = 'http://docs.oasis-open.org/wss/2004/01/oasis-200401-wss-wssecurity-secext-1.0.xsd'


def answer(root, body, attributes=''):
    return 200, 'text/xml; charset=utf-8', ("<?xml version='1.0' encoding='utf-8'?><%s xmlns=\"%s\" Version=\"1.0\"%s>%s</%s>"
                                            % (root, NS, attributes, body, root))


def failure(root, text):
    return answer(root, '<Errors><Error Status="NotProcessed" ShortText="%s" /></Errors>' % text)


def booking_code(h, o, check_in, nights):
    return '%s-%s-%s-%d' % (common.code_of(h), o['RoomCode'], check_in.strftime('%Y%m%d'), nights)


def penalty(o, check_in):
    return ('<CancelPenalties><CancelPenalty><Deadline Units="%d" /><Charge Amount="%.2f" /></CancelPenalty></CancelPenalties>'
            % ((check_in - o['FreeUntil']).days - 1, o['Total']))


def avail(op):
    search = op.find('{%s}HotelSearch' % NS)
    dates = search.find('{%s}DateRange' % NS)
    check_in, check_out = common.parse_date(dates.get('Start')), common.parse_date(dates.get('End'))
    nights = (check_out - check_in).days
    ref = search.find('{%s}HotelRef' % NS)
    found = [common.hotel(ref.get('HotelCode'))] if ref is not None else common.hotels_in(search.find('{%s}HotelLocation' % NS).get('CityCode'))
    rph = ','.join(c.get('RPH') for c in search.findall('{%s}RoomCandidates/{%s}RoomCandidate' % (NS, NS)))
    hotels = ''
    for h in (h for h in found if h):
        city = next(c for c in common.INVENTORY['cities'] if c['GTCityId'] == h['GTCityId'])
        rooms = ''
        for o in common.offers(CODE, h, check_in, nights):
            rooms += ('<Room RPH="%s"><RoomType Name="%s"><Special>%s</Special></RoomType><RoomRates><RoomRate BookingCode="%s" MealPlan="%s">'
                      '<Total Amount="%.2f" Currency="%s" />%s</RoomRate></RoomRates></Room>'
                      % (rph, o['RoomName'], o['MealName'], booking_code(h, o, check_in, nights), o['MealCode'], o['Total'],
                         o['Currency'], penalty(o, check_in)))
        hotels += ('<Hotel><Info HotelCode="%s" HotelName="%s" Rating="%s*"><Address><AddressLine>%s</AddressLine><CityName>%s</CityName>'
                   '<CountryName>%s</CountryName></Address></Info><Rooms>%s</Rooms></Hotel>'
                   % (common.code_of(h), h['HotelName'], h['StarRating'], h['Address'], city['CityName'], city['CountryName'], rooms))
    return answer('OTA_HotelAvailRS', '<Success /><Hotels HotelCount="%d">%s</Hotels>' % (hotels.count('<Hotel>'), hotels))


def offer_of(code):
    """The hotel, offer, check-in and nights a booking code stands for, or None."""
    try:
        hotel_code, room_code, day, nights = code.split('-')
        h, check_in = common.hotel(hotel_code), common.parse_date(day)
        return h, common.offer(CODE, h, room_code, check_in, int(nights)), check_in, int(nights)
    except (ValueError, TypeError):
        return None


def res(op):
    codes = [r.get('BookingCode') for r in op.findall('{%s}HotelRes/{%s}Rooms/{%s}Room/{%s}RoomRate' % (NS, NS, NS, NS))]
    offers = [offer_of(c) for c in codes]
    if not codes or any(o is None or o[1] is None for o in offers):
        return failure('OTA_BookingInfoRS', 'unknown booking code')
    if op.get('Transaction') == 'PreBooking':
        return answer('OTA_BookingInfoRS', '<Success>Successful operation</Success>')
    h, _, check_in, nights = offers[0]
    total = sum(o['Total'] for _, o, _c, _n in offers)
    reference = common.book(CODE, {'codes': codes, 'client': op.find('{%s}UniqueID' % NS).get('ID'), 'total': total,
                                   'charged_from': offers[0][1]['FreeUntil'] + timedelta(days=1)})
    rooms = ''.join('<Room><RoomType Name="%s"><Special>%s</Special></RoomType><RoomRate BookingCode="%s">%s</RoomRate></Room>'
                    % (o['RoomName'], o['MealName'], c, penalty(o, ci)) for c, (_, o, ci, _n) in zip(codes, offers))
    return answer('OTA_BookingInfoRS', '<Success>Successful operation</Success><HotelResList><HotelRes ResStatus="OK"><Rooms>%s</Rooms>'
                  '<Info HotelCode="%s" HotelName="%s"><Address><AddressLine>%s</AddressLine></Address></Info></HotelRes></HotelResList>'
                  '<ResGlobalInfo><ResIDs><ResID Type="Reservation" ID="%s" /></ResIDs><Total Amount="%.2f" Currency="GBP" /></ResGlobalInfo>'
                  % (rooms, common.code_of(h), h['HotelName'], h['Address'], reference, total))


def cancel(op):
    reference = op.find('{%s}UniqueID' % NS).get('ID')
    charge = common.charge(reference)
    if not common.cancel(CODE, reference):
        return failure('OTA_BookingInfoRS', 'reservation not found or already cancelled')
    return answer('OTA_BookingInfoRS', '<Success>Successful operation</Success><HotelResList><HotelRes ResStatus="CA"><HotelResInfo>'
                  '<HotelResIDs><HotelResID ID="H%s" /></HotelResIDs></HotelResInfo></HotelRes></HotelResList>'
                  '<ResGlobalInfo><ResIDs><ResID Type="Reservation" ID="%s" /></ResIDs><Total Amount="%.2f" Currency="GBP" /></ResGlobalInfo>'
                  % (reference, reference, charge))


def handle(req):
    root = ET.fromstring(req.body.encode('utf-8'))
    security = root.find('{http://schemas.xmlsoap.org/soap/envelope/}Header/{%s}Security' % WSSE)
    op = next(iter(root.find('{http://schemas.xmlsoap.org/soap/envelope/}Body')))
    kind = req.path.rstrip('/').split('/')[-2]
    name = {'hotelavail': 'OTA_HotelAvailRS'}.get(kind, 'OTA_BookingInfoRS')
    if not (common.credentials_ok(CODE, security.findtext('{%s}Username' % WSSE), security.findtext('{%s}Password' % WSSE))
            and security.findtext('Context') == common.misc_field(CODE)):
        return failure(name, 'Authentication failed')
    return {'hotelavail': avail, 'hotelres': res, 'hotelcancel': cancel}[kind](op)
